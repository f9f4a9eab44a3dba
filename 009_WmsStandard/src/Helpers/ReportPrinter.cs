/*
 * Sends a ZPL label to a printer and shows a toast naming the title on success. The address is
 * taken from the printing settings, and a "host:port" address is printed over TCP after a
 * reachability check on that port. Any other address is printed over Bluetooth when PrintType is
 * "BT", and otherwise over TCP after a host reachability check. Because Print is async void,
 * callers cannot await it or observe its errors.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard.Tools;
using Common.ZplPrinting;
using Common.ZplPrinting.Helpers;
using Plugin.Connectivity;
using WmsStandard.Resources;

namespace WmsStandard.Helpers
{
    public class ReportPrinter
    {
        public static async void Print(string title, string labelData)
        {
            var zplPrint = new ZplPrint();
            await Task.Delay(100);
            // The custom print address (for BT the Bluetooth printer's) is used when a custom print
            // type is on; otherwise the WMS IP address is used.
            var ip = Common.ZplPrinting.Helpers.Settings.CustomPrintType
                ? Common.ZplPrinting.Helpers.Settings.PrintAddress
                : Settings.IpAddress;
            if (!string.IsNullOrWhiteSpace(ip))
            {
                if (Text.Occurs(":", ip) == 1)
                {
                    var parsedAddress = Text.Split(ip, ':');
                    bool isReachable = await CrossConnectivity.Current.IsRemoteReachable(parsedAddress[0], Convert.ToInt32(parsedAddress[1]));
                    if (!isReachable)
                    {
                        // An unreachable printer ends the call silently, with no toast.
                        return;
                    }

                    var isPrinted = zplPrint.PrintTcp(ip, labelData);
                    if (isPrinted)
                    {
                        UserDialogs.Instance.Toast(string.Format(WmsResources.SuccessfullyPrinted, title));
                    }
                }
                else
                {
                    // A network address must be reachable; a Bluetooth address is no host to look up.
                    bool isReachable = Text.CompareEx(Settings.PrintType, "BT") || await CrossConnectivity.Current.IsReachable(ip);
                    if (!isReachable)
                    {
                        return;
                    }

                    if (Text.CompareEx(Settings.PrintType, "BT"))
                    {
                        // Bluetooth printing ignores ip and sends the label through ZplPrint's own
                        // Bluetooth path.
                        bool isPrinted = await zplPrint.PrintBluetooth(labelData);
                        if (!isPrinted)
                        {
                            return;
                        }

                        UserDialogs.Instance.Toast(string.Format(WmsResources.SuccessfullyPrinted, title));
                    }
                    else
                    {
                        var isPrinted = zplPrint.PrintTcp(ip, labelData);
                        if (isPrinted)
                        {
                            UserDialogs.Instance.Toast(string.Format(WmsResources.SuccessfullyPrinted, title));
                        }
                    }
                }
            }
            else
            {
                // An empty address is reported only when a custom print type is on; otherwise
                // nothing is printed and no message appears.
                if (Common.ZplPrinting.Helpers.Settings.CustomPrintType)
                {
                    UserDialogs.Instance.Toast(WmsResources.EmptyPrinterAddress);
                }
            }
        }
    }
}
