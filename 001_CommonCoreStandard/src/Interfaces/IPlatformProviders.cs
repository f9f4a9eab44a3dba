using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard.Model;
using Xamarin.Forms;

namespace Common.CoreStandard.Interfaces
{
    // Platform services, resolved through DependencyService.

    public interface IMacAddressProvider
    {
        string MacAddress { get; }
    }

    public interface ISDKVersionProvider
    {
        bool IsKitkat { get; }
    }

    public interface IBadgeProvider
    {
        void UpdateCount(int count);
    }

    public interface ICrashReportProvider
    {
        CrashReport CreateReport(Exception exception);
    }

    public interface IClientCertificateStorage
    {
        ClientCertificate FindCertificateForService(string serverUrl);
        void Save(ClientCertificate certificate);
        void Delete(string serverUrl);
    }

    /// <summary>
    /// Opens another app by its URI; false when none can open it.
    /// </summary>
    public interface IAppHandler
    {
        Task<bool> LaunchApp(string uri);
    }

    public interface IApplicationProvider
    {
        void Close();
    }

    public interface IBluetoothProvider
    {
        Task CheckPermissions();
    }

    /// <summary>
    /// A Bluetooth barcode scanner; scans go to the page set by SetPageId.
    /// </summary>
    public interface IBluetoothScannerProvider
    {
        void SetPageId(Guid pageId);
        List<string> GetConnectedDevicesList();
    }

    public interface IWiredScannerProvider
    {
        void SetPageId(Guid pageId);
    }

    /// <summary>
    /// Lets the user pick a file; its path, or null when cancelled.
    /// </summary>
    public interface IFilePathProvider
    {
        Task<string> PickFileAsync();
    }

    /// <summary>
    /// Sender of Messages.KeyboardListener with each key typed on a hardware keyboard or scanner.
    /// </summary>
    public interface IKeyboardListener
    {
    }

    public interface ILinkReplacer
    {
        string Exec(string linkedText);
    }

    public interface IWebViewPrintService
    {
        void Print(WebView view, string filePath);
    }

    public enum DeviceOrientation
    {
        Portrait,
        Landscape
    }
}
