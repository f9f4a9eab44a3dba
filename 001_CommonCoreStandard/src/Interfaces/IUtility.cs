using System.Collections.Generic;
using Common.CoreStandard.WebService;

namespace Common.CoreStandard.Interfaces
{
    /// <summary>
    /// Secure storage of the accounts signed in per service address.
    /// </summary>
    public interface IUtility
    {
        Account FindAccountForService(string username, string serverUrl);
        Account FindAccountForService(string serverUrl);
        IEnumerable<Account> FindAccountsForService(string serverUrl);
        void Save(Account account);
        void Delete(string username, string serverUrl);
    }
}
