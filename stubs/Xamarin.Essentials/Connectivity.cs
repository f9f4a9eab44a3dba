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

        static NetworkAccess? simulated;

        /// <summary>Internet while an interface is up (loopback too: the back-end stand-in runs on this machine), else None; setting it simulates the phone's network.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => simulated ?? (NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                || n.NetworkInterfaceType == NetworkInterfaceType.Loopback) ? NetworkAccess.Internet : NetworkAccess.None);
            set { simulated = value; RaiseConnectivityChanged(); }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Raised on every address change of the machine; tests may raise it too.</summary>
        public static void RaiseConnectivityChanged() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
    }
}
