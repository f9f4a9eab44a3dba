/*
 * Adds string action keys to the shared Actions set. Each value equals its field name, and the
 * fields are static but not const.
 */
namespace Belralio.Helpers
{
    public class Actions : Common.CoreStandard.Helpers.Actions
    {
        public static string InChannelHubIncome = "InChannelHubIncome";
        public static string HubIncome = "HubIncome";
        public static string Reference = "Reference";
        public static string InCommentsReference = "InCommentsReference";
        public static string MessageIncome = "MessageIncome";
    }
}
