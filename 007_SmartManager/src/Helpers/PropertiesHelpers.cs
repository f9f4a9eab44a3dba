/*
 * Holds one shared Properties object that any code can read or replace.
 */
namespace SmartManager.Helpers
{
    using Common.CoreStandard.Model;

    public class PropertiesHelpers
    {
        public static Properties Properties { get; set; }
    }
}
