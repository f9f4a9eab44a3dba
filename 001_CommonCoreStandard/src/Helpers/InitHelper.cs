using System.Threading.Tasks;

namespace Common.CoreStandard.Helpers
{
    /// <summary>
    /// One-time start-up work after the main page first appears.
    /// </summary>
    public static class InitHelper
    {
        public static Task Init()
        {
            ApplicationBase.Current.InitGoogleAnalytics();
            return Task.CompletedTask;
        }
    }
}
