/*
 * Keeps sign-in accounts as one JSON array under a single preferences key. Each call reads the
 * whole list anew through load, and Save and Delete write all of it back. The class is registered
 * with the DependencyService as an override of UtilityBase.
 */
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Tools;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(Common.CoreStandard.WebService.AccountStorage))]
namespace Common.CoreStandard.WebService
{
    /// <summary>
    /// The stored accounts: one JSON list in the preferences, the latest saved first.
    /// </summary>
    public class AccountStorage : UtilityBase
    {
        private const string _accountsKey = "ACCOUNTSKEY";

        public override void Save(Account account)
        {
            var accounts = load();
            // Drops any earlier entry with the same address and a login that Text.CompareEx
            // matches, so the newly inserted account is the only one for that pair.
            accounts.RemoveAll(a => a.ServerUrl == account.ServerUrl && Text.CompareEx(a.Login, account.Login));
            accounts.Insert(0, account);
            Preferences.Set(_accountsKey, JsonConvert.SerializeObject(accounts));
        }

        public override IEnumerable<Account> FindAccountsForService(string serverUrl)
        {
            // Yields every account saved for exactly this address, read afresh on each call.
            return load().Where(a => a.ServerUrl == serverUrl);
        }

        public override void Delete(string username, string serverUrl)
        {
            var accounts = load();
            accounts.RemoveAll(a => a.ServerUrl == serverUrl && Text.CompareEx(a.Login, username));
            Preferences.Set(_accountsKey, JsonConvert.SerializeObject(accounts));
        }

        private static List<Account> load()
        {
            // When nothing is stored yet, the result is an empty list.
            return JsonConvert.DeserializeObject<List<Account>>(Preferences.Get(_accountsKey, "[]"));
        }
    }
}
