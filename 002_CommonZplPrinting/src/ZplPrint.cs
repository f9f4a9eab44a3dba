/*
 * Sends label text to printers through LinkOS connections, over TCP or Bluetooth.
 * GetActiveBlueToothDevice finds a connected Bluetooth device and caches it, with an opened
 * connection, in Settings. PrintBluetooth picks an address from settings or that device and reuses
 * the cached connection. PrintTcp builds a fresh TCP connection with retries. Both paths end in
 * Print, which runs CheckPrinterLanguage, encodes and writes the label, and then closes the
 * connection, so a cached connection is reopened on the next print.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.ZplPrinting.Helpers;
using LinkOS.Plugin;
using LinkOS.Plugin.Abstractions;
using Plugin.Bluetooth;
using Plugin.Bluetooth.Abstractions;

namespace Common.ZplPrinting
{
    public class ZplPrint
    {
        /// <summary>
        /// The cached device is tried first, then paired devices in enumeration order, and the
        /// first one that reports connected wins; showMessage only controls the alerts.
        /// </summary>
        public async Task<IBluetoothDevice> GetActiveBlueToothDevice(bool showMessage)
        {
            var activeDevice = Settings.ActiveBlueToothDevice;
            if (activeDevice != null)
            {
                await activeDevice.Connect();
                if (activeDevice.IsConnected)
                    return activeDevice;
                // If the cached device cannot reconnect, the cache is cleared so later calls scan
                // the paired devices.
                activeDevice = null;
                Settings.ActiveBlueToothDevice = null;
            }
            // The using block disposes the Bluetooth instance when the scan ends, but a device
            // found here is kept.
            using(var bluetooth = CrossBluetooth.Current)
            {
                if (bluetooth == null || !bluetooth.IsAvailable)
                {
                    if (showMessage)
                    {
                        UserDialogs.Instance.Alert("Данное устройство не поддерживает bluetooth соединения.");
                        await Task.Delay(50);
                    }
                    return null;
                }

                try
                {
                    if (!bluetooth.IsTurnedOn)
                    {
                        if (showMessage)
                        {
                            UserDialogs.Instance.Alert("На данном устройстве отключен bluetooth. Включите и попробуйте еще раз.");
                            await Task.Delay(50);
                        }

                        return null;
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading IsTurnedOn is treated as unavailable and returns
                    // null without an alert.
                    return null;
                }

                var pairedDevices = await bluetooth.GetPairedDevices();
                foreach (var device in pairedDevices)
                {
                    await device.Connect();
                    if (device.IsConnected)
                    {
                        activeDevice = device;
                        break;
                    }
                }
            }

            if (activeDevice != null)
            {
                var blAddress = activeDevice.Address;
                // A blank device address falls back to the saved PrintAddress.
                var printAddress = string.IsNullOrWhiteSpace(blAddress) ? Settings.PrintAddress : blAddress;
                IConnection connection = Settings.BtConnection ?? ConnectionBuilder.Current.Build(printAddress);
                try
                {
                    if (!connection.IsConnected)
                        connection.Open();
                }
                catch (Exception)
                {
                    // If opening fails, null is returned and neither the device nor the connection
                    // is cached.
                    return null;
                }
                Settings.BtConnection = connection;
                Settings.ActiveBlueToothDevice = activeDevice;
            }

            return activeDevice;
        }

        /// <summary>
        /// This blocks the calling thread. A failed open waits one second, with at most 30
        /// attempts, so an unreachable printer costs about 30 seconds plus the open time before
        /// Print fails.
        /// </summary>
        public bool PrintTcp(string ipAddress, string zplLabel)
        {
            // A connection is built for the given IP address.
            IConnection connection = ConnectionBuilder.Current.Build("TCP:" + ipAddress);
            if (connection == null)
                return false;
            // A connection that is already open skips the retry loop.
            if (connection.IsConnected)
                return Print(connection, zplLabel);

            var tryCount = 0;
            do
            {
                try
                {
                    tryCount++;
                    // This is reassigned before every attempt.
                    connection.MaxTimeoutForRead = 1;
                    connection.Open();
                }
                catch(Exception)
                {
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                }

            } while (!connection.IsConnected && tryCount < 30);

            try
            {
                return Print(connection, zplLabel);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The address comes from saved PrintAddress when CustomPrintType is on and that value is
        /// not blank, otherwise from the cached device, otherwise from a new scan. A cached
        /// BtConnection takes precedence over the chosen address.
        /// </summary>
        public async Task<bool> PrintBluetooth(string zplLabel)
        {
            var activeDevice = Settings.ActiveBlueToothDevice;
            var address = Settings.CustomPrintType ? Settings.PrintAddress : string.Empty;
            var printAddress = address;
            if (string.IsNullOrWhiteSpace(address))
            {
                if (activeDevice != null)
                    printAddress = activeDevice.Address;
                else
                {
                    var device = await GetActiveBlueToothDevice(true);
                    printAddress = device == null ? string.Empty : device.Address;
                }
            }

            if (string.IsNullOrEmpty(printAddress))
            {
                UserDialogs.Instance.Alert("Не найден подключенный по Bluetooth принтер для печати. Подключите принтер и попробуйте еще раз.");
                await Task.Delay(50);
                return false;
            }

            try
            {
                IConnection connection = Settings.BtConnection ?? ConnectionBuilder.Current.Build(printAddress);
                if (!connection.IsConnected)
                    connection.Open();
                // Open can return without throwing yet leave the connection closed, so the cache
                // is cleared to force a new build next time.
                if (!connection.IsConnected)
                {
                    Settings.BtConnection = null;
                    UserDialogs.Instance.Alert("Не удалось подключиться к принтеру для печати по Bluetooth.");
                    await Task.Delay(50);
                    return false;
                }
                Settings.BtConnection = connection;

                // Print closes this connection afterwards, so the next call reopens the cached
                // object.
                return Print(connection, zplLabel);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert("Не удалось подключиться к принтеру для печати по Bluetooth.");
                await Task.Delay(50);
            }
            return false;
        }

        /// <summary>
        /// This returns true only when the write finishes without an exception. Every exception is
        /// swallowed as false, and the finally block closes the connection even when the language
        /// check fails.
        /// </summary>
        public bool Print(IConnection connection, string label)
        {
            try
            {
                if (!connection.IsConnected)
                    connection.Open();

                if (!CheckPrinterLanguage(connection))
                    return false;
                // Text containing the ZPL ^XA or ^XZ markers is sent as UTF-8, and any other text
                // is sent as Windows-1251.
                var encoding = label.Contains("^XA") || label.Contains("^XZ") ? Encoding.UTF8 : Encoding.GetEncoding("Windows-1251");
                var bytes = encoding.GetBytes(label);

                connection.Write(bytes);

                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (connection.IsConnected)
                    connection.Close();
            }

            return false;
        }

        /// <summary>
        /// In "BT" mode this returns false when opening fails or the reply lacks "zpl"; any other
        /// mode writes fixed setup and returns true without reading a reply.
        /// </summary>
        public bool CheckPrinterLanguage(IConnection connection)
        {
            if (!connection.IsConnected)
            {
                try
                {
                    connection.Open();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            if (Settings.PrintType == "BT")
            {
                var command1 = "! U1 setvar \"media.type\" \"label\"";
                var command2 = "! U1 setvar \"media.sense_mode\" \"gap\"";
                connection.Write(Encoding.UTF8.GetBytes(command1));
                connection.Write(Encoding.UTF8.GetBytes(command2));

                var langCommand = "! U1 setvar \"device.languages\" \"zpl\"\r\n\r\n";

                connection.Write(Encoding.UTF8.GetBytes(langCommand));
                var languageBytes = connection.SendAndWaitForResponse(Encoding.UTF8.GetBytes("! U1 getvar \"device.languages\"\r\n\r\n"), 500, 100, null);

                // The reply is decoded as UTF-8, the same encoding the commands are sent in.
                var response = Encoding.UTF8.GetString(languageBytes, 0, languageBytes.Length);
                // This is a case-sensitive substring test, so a reply of "hybrid_xml_zpl" passes
                // but "ZPL" fails.
                if (!response.Contains("zpl"))
                {
                    UserDialogs.Instance.Toast("Printer language not set. Not a ZPL printer.");
                    return false;
                }

                return true;
            }

            // This fixed command string is written as UTF-8 before every label in non-"BT" mode.
            var zplCommand = "~SD10~TA000~JSN^XA^SZ2^PW405^LL639^PON^PR2,2^PMN^MNN^LS0^MTT^MMT,N^MPE^XZ^XA^JUS^XZ";
            connection.Write(Encoding.UTF8.GetBytes(zplCommand));

            return true;
        }
    }

    /// <summary>
    /// This is the result type returned by IPrintingService, a success flag with an optional
    /// message.
    /// </summary>
    public class LabelPrintResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
