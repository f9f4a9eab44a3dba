/*
 * Adds the FormioApproved message name, whose value matches its identifier.
 */
namespace FormioEngineStandard.Tools
{
    public class Messages : Common.CoreStandard.Tools.Messages
    {
        public const string FormioApproved = "FormioApproved";
    }
}
