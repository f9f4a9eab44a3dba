/*
 * Fetches all reminders by sending an empty anonymous object, so the request carries no
 * parameters.
 */
using System.Threading.Tasks;
using Common.CoreStandard;
using Belralio.Model.Reminders;

namespace Belralio.Repository
{
    public class RemindersRepository
    {
        public static Task<RemindersRequestResult> GetReminders()
        {
            return WebServiceHelper.Execute<RemindersRequestResult>("REMINDERS.RETRIEVEALL", new { });
        }
    }
}
