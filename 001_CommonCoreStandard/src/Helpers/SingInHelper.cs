using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.WebService;
using Newtonsoft.Json;

namespace Common.CoreStandard.Helpers
{
    /// <summary>
    /// Sign-in by signature: the server gives data to sign, the user's key signs it and the server checks the signature.
    /// </summary>
    public static class SingInHelper
    {
        /// <summary>
        /// The data to sign; null or empty when the server gives none.
        /// </summary>
        public static Task<string> GetGuid()
        {
            return WebServiceHelper.Execute("AUTH.GETSIGNDATA", null, new ExecuteParameters { IsAnonymous = true });
        }

        /// <summary>
        /// Sets the session and raises signedIn when the server accepts the signature; a refusal shows as a toast.
        /// </summary>
        public static async Task LogIn(string guid, string signedData, EventHandler<EventArgs> signedIn, object sender)
        {
            var authData = JsonConvert.SerializeObject(new Dictionary<string, string> { { "GUID", guid }, { "SIGN", signedData } });
            if (await LoginHelper.TryLoginAlternative(authData, (int)LoginType.Signature))
                signedIn?.Invoke(sender, EventArgs.Empty);
        }
    }
}
