/*
 * Extends the shared settings with one process-wide static object instance.
 */
namespace FormioEngineStandard.Helpers
{
    public class Settings : Common.CoreStandard.Helpers.Settings
    {
        public static object MessagingSubscriber = new object();
    }
}
