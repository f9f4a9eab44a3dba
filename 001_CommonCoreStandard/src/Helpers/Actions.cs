/*
 * Holds the shared action name string that identifies opening a URL.
 */
namespace Common.CoreStandard.Helpers
{
    public class Actions
    {
        public static string OpenUrl = "OpenUrl";

    }
}
