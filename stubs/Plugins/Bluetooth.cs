// Stand-in for Plugin.Bluetooth: the phone has no adapter unless a test adds paired devices to PairedDevices.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Bluetooth.Abstractions;

namespace Plugin.Bluetooth.Abstractions
{
    public interface IBluetooth : IDisposable
    {
        bool IsAvailable { get; }
        bool IsTurnedOn { get; }
        Task<IEnumerable<IBluetoothDevice>> GetPairedDevices();
    }

    public interface IBluetoothDevice
    {
        string Address { get; }
        bool IsConnected { get; }
        Task Connect();
    }
}

namespace Plugin.Bluetooth
{
    public static class CrossBluetooth
    {
        public static List<IBluetoothDevice> PairedDevices { get; } = new List<IBluetoothDevice>();

        public static IBluetooth Current => new Adapter();

        class Adapter : IBluetooth
        {
            public bool IsAvailable => PairedDevices.Count > 0;
            public bool IsTurnedOn => IsAvailable;
            public Task<IEnumerable<IBluetoothDevice>> GetPairedDevices() => Task.FromResult<IEnumerable<IBluetoothDevice>>(PairedDevices.ToArray());
            public void Dispose() { }
        }
    }
}
