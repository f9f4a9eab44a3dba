/*
 * Opens a Skype login for a call or a chat through a platform implementation.
 */
using System.Threading.Tasks;

namespace Common.CoreStandard.Interfaces
{
    public enum SkypeAction
    {
        Phone,
        Chat
    }

    public interface ISkypeProvider
    {
        Task Open(string login, SkypeAction action);
    }
}
