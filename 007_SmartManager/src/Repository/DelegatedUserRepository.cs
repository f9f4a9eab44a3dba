/*
 * Thin wrappers over three server methods for delegated users: fetching the list, sending one user
 * ID, and sending a user ID with a date range. Each returns the WebServiceHelper task unchanged.
 */
using Common.CoreStandard;
using SmartManager.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    public class DelegatedUserRepository
    {
        public static Task<List<DelegatedUser>> GetUsers()
        {
            // An empty anonymous object is sent because the call needs no parameters.
            return WebServiceHelper.Execute<List<DelegatedUser>>("GETDELEGATEDUSERS", new { });
        }

        public static Task<Dictionary<string, object>> SelectUser(string userId)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("DELEGATEFROMUSER", new { userID = userId });
        }

        public static Task<Dictionary<string, object>> DelegateRights(string userId, DateTime dateFrom, DateTime dateTo)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("ADDDELEGATEUSER", new { userID = userId, dateFrom = dateFrom, dateTo = dateTo });
        }
    }
}
