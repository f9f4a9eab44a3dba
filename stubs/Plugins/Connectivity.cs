// Stand-in for Plugin.Connectivity: reachability by a real TCP connect or DNS look-up within the timeout.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public async Task<bool> IsReachable(string host, int msTimeout = 5000)
        {
            try
            {
                // Resolving the name is enough here, where Plugin.Connectivity instead checks
                // whether the resolved address itself answers within the timeout.
                var lookup = Dns.GetHostAddressesAsync(host);
                return await Task.WhenAny(lookup, Task.Delay(msTimeout)) == lookup && (await lookup).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
