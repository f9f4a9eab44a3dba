/*
 * Declares one read-write bool, IsAwaitingMessageResult, that implementers must expose.
 */
namespace Belralio.Tools
{
    public interface IAwaitingMessageSender
    {
        bool IsAwaitingMessageResult { get; set; }
    }
}
