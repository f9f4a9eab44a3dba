/*
 * Asks the server method GETUSERSINFO for user information, sending an empty group id list with
 * the test-group flag set to true, and deserializes the reply into a list of UserInfo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using SmartManager.Model;

namespace SmartManager.Repository
{
    /// <summary>
    ///     Репозиторий для пользователей.
    /// </summary>
    public class UserRepository
    {
        public static Task<List<UserInfo>> GetUsers()
        {
            var parameters = new
            {
                GROUPIDS = new List<Dictionary<string, string>>(),
                USEONLYTESTGROUP = true
            };
            return WebServiceHelper.Execute<List<UserInfo>>("GETUSERSINFO", parameters);
        }
    }
}
