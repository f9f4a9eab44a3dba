// Stand-in for Xamarin.Essentials Connectivity: network access read from this machine's network interfaces.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Local, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static Connectivity() => NetworkChange.NetworkAddressChanged += (s, e) => RaiseConnectivityChanged();

        /// <summary>Internet when an interface other than loopback is up and has a gateway; Local when one is up without; else None.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
                if (up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0)) return NetworkAccess.Internet;
                return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Raised on every address change of the machine; tests may raise it too.</summary>
        public static void RaiseConnectivityChanged() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
    }
}
