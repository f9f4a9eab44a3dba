/*
 * Result of checking a server address: reachable, wrong address, or no network.
 */
namespace Common.CoreStandard.Helpers
{
    public enum PingStatus
    {
        Success,
        WrongUrl,
        NoNetworkConnection
    }
}
