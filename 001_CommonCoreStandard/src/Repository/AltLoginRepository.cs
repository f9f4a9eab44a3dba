using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Repository
{
    /// <summary>
    /// Sign-in with a temporary password sent by SMS or e-mail, and mobile ID signing.
    /// </summary>
    public static class AltLoginRepository
    {
        /// <summary>
        /// Sends a temporary password to the phone (mode 0) or e-mail address (mode 1).
        /// </summary>
        public static Task<Dictionary<string, object>> LoginAlternative(string phoneOrEmail, int mode)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("AUTH.SENDTEMPPASSWORD", new { ID = phoneOrEmail, MODE = mode },
                new ExecuteParameters { IsAnonymous = true });
        }

        public static Task<Dictionary<string, object>> CheckTempPasswordAlt(string password, string ticket)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("AUTH.CHECKTEMPPASSWORD", new { PASSWORD = password, TICKET = ticket },
                new ExecuteParameters { IsAnonymous = true });
        }

        /// <summary>
        /// Null when the operator did not sign.
        /// </summary>
        public static Task<MobileIDResult> MobileIDSign(MobileModel mobileModel)
        {
            return WebServiceHelper.Execute<MobileIDResult>("MOBILEID.SIGN", mobileModel);
        }
    }
}
