/*
 * Caches user parameters per login in a static dictionary and calls the MP.USERPARAM web service
 * only when the login is not cached yet; ClearCache empties it.
 */
using Common.CoreStandard.Model;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.CoreStandard.Repository
{
    public static class UserRepository
    {
        private static readonly Dictionary<string, UserParameters> _cache = new Dictionary<string, UserParameters>();
        public static async Task<UserParameters> GetUserParameters(string login)
        {
            if (_cache.TryGetValue(login, out UserParameters result))
                return result;
            result = await WebServiceHelper.Execute<UserParameters>("MP.USERPARAM", new { login = login });
            // If the service returns null, that null is stored too, so later calls for the same
            // login return null without calling the service again.
            _cache[login] = result;
            return result;
        }

        internal static void ClearCache()
        {
            _cache.Clear();
        }
    }
}
