/*
 * Holds the text of one chat message pushed by the hub.
 */
namespace SignalR.Core.Model
{
    public class ChatMessage
    {
        public string Message { get; set; }
        public ChatMessage()
        {
        }
    }
}
