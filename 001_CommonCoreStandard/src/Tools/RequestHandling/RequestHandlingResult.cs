/*
 * Two plain settable flags, IsNull and HasError, with no logic.
 */
namespace Common.CoreStandard.Tools.RequestHandling
{
    public class RequestHandlingResult
    {
        public bool IsNull { get; set; }

        public bool HasError { get; set; }
    }
}
