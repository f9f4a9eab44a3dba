/*
 * Base for account storage keyed by server URL. Derived classes implement saving, listing and
 * deleting accounts, and the two lookups here pick one account from the listing.
 */
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.Tools;
using Common.CoreStandard.WebService;

namespace Common.CoreStandard.Interfaces
{
    public abstract class UtilityBase : IUtility
    {
        //----------------------------------------------------------------------------------------------------
        public Account FindAccountForService(string username, string serverUrl)
        {
            var accounts = FindAccountsForService(serverUrl);

            return accounts?.FirstOrDefault(account => Text.CompareEx(account.Login, username));            
        }
        //----------------------------------------------------------------------------------------------------
        public Account FindAccountForService(string serverUrl)
        {
            var accounts = FindAccountsForService(serverUrl);

            return accounts?.FirstOrDefault();
        }

        public abstract void Save(Account account);
        //----------------------------------------------------------------------------------------------------
        public abstract IEnumerable<Account> FindAccountsForService(string serverUrl);
        //----------------------------------------------------------------------------------------------------
        public abstract void Delete(string username, string serverUrl);

    }
}
