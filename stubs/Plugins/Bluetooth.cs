// Stand-in for Plugin.Bluetooth: the phone has an adapter while PairedDevices holds a device: the printer whose address BLUETOOTH_PRINTER
// names (for example AC:3F:A4:00:11:22), and those a test adds.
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

        static CrossBluetooth()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BLUETOOTH_PRINTER")))
                PairedDevices.Add(new PairedPrinter(Environment.GetEnvironmentVariable("BLUETOOTH_PRINTER")));
        }

        public static IBluetooth Current => new Adapter();

        class Adapter : IBluetooth
        {
            public bool IsAvailable => PairedDevices.Count > 0;
            public bool IsTurnedOn => IsAvailable;
            public Task<IEnumerable<IBluetoothDevice>> GetPairedDevices() => Task.FromResult<IEnumerable<IBluetoothDevice>>(PairedDevices.ToArray());
            public void Dispose() { }
        }
    }

    /// <summary>A paired printer: it connects whenever asked; LinkOS's stand-in takes what is sent to its address.</summary>
    public class PairedPrinter : IBluetoothDevice
    {
        public PairedPrinter(string address) => Address = address;

        public string Address { get; }
        public bool IsConnected { get; private set; }
        public Task Connect() => Task.FromResult(IsConnected = true);
    }
}
