/*
 * Contract for obtaining an IBluetooth instance from an implementing class.
 */
using Plugin.Bluetooth.Abstractions;

namespace Common.ZplPrinting
{
    public interface IBluetoothService
    {
        IBluetooth GetBluetooth();
    }
}
