/*
 * Android versions of small shared platform services, each registered with the Forms
 * DependencyService and independent of the others. They cover the MAC address, an older-Android
 * check, the launcher badge, crash reports, client certificates per server, opening URIs and
 * Skype, closing the app and picking a file. Only two of them keep state: certificates live as one
 * JSON string in Xamarin.Essentials Preferences, and picked files are copied into
 * FileSystemHelper's cache folder. Closing the app needs MainActivityBase.Current, which the
 * activity's OnCreate sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Common.CoreDroid;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Launcher = Xamarin.Essentials.Launcher;

[assembly: Dependency(typeof(MacAddressProvider))]
[assembly: Dependency(typeof(SDKVersionProvider))]
[assembly: Dependency(typeof(BadgeProvider))]
[assembly: Dependency(typeof(CrashReportProvider))]
[assembly: Dependency(typeof(ClientCertificateStorage))]
[assembly: Dependency(typeof(AppHandler))]
[assembly: Dependency(typeof(SkypeProvider))]
[assembly: Dependency(typeof(ApplicationProvider))]
[assembly: Dependency(typeof(FilePathProvider))]
namespace Common.CoreDroid
{
    /// <summary>
    /// The hardware address of the first active network interface other than loopback.
    /// </summary>
    public class MacAddressProvider : IMacAddressProvider
    {
        /// <summary>
        /// Example: address bytes 02 00 5E 10 00 01 give "02:00:5E:10:00:01". Interfaces whose
        /// address is not six bytes are skipped, and null comes back when none is left.
        /// </summary>
        public string MacAddress => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().GetAddressBytes())
            .Where(bytes => bytes.Length == 6)
            .Select(bytes => string.Join(":", bytes.Select(b => b.ToString("X2"))))
            .FirstOrDefault();
    }

    public class SDKVersionProvider : ISDKVersionProvider
    {
        /// <summary>
        /// True for API levels below 21, which is KitKat and older.
        /// </summary>
        public bool IsKitkat => Build.VERSION.SdkInt < BuildVersionCodes.Lollipop;
    }

    /// <summary>
    /// The launcher icon's badge: the count is broadcast to the launcher.
    /// </summary>
    public class BadgeProvider : IBadgeProvider
    {
        public void UpdateCount(int count)
        {
            var context = Android.App.Application.Context;
            // The count goes out as a broadcast; when nothing listens for this action it is
            // dropped and no badge changes.
            context.SendBroadcast(new Intent("android.intent.action.BADGE_COUNT_UPDATE").PutExtra("badge_count", count).PutExtra("badge_count_package_name", context.PackageName));
        }
    }

    public class CrashReportProvider : ICrashReportProvider
    {
        public CrashReport CreateReport(Exception exception)
        {
            // StackTrace takes ToString, which holds the type, the message, inner exceptions and
            // the trace; Device reads like "ModelName, Android API 29".
            return new CrashReport
            {
                Message = exception.Message,
                StackTrace = exception.ToString(),
                AppVersion = new VersionProvider().VersionName,
                Device = DeviceInfo.Model + ", Android API " + (int)Build.VERSION.SdkInt
            };
        }
    }

    /// <summary>
    /// Client certificates, one per service address, kept as a JSON list in the preferences.
    /// </summary>
    public class ClientCertificateStorage : IClientCertificateStorage
    {
        const string _certificatesKey = "CLIENTCERTIFICATES";

        public ClientCertificate FindCertificateForService(string serverUrl)
        {
            // This is an exact, case-sensitive match on the URL, and it gives null when no
            // certificate was saved for that URL.
            return load().FirstOrDefault(c => c.ServerUrl == serverUrl);
        }

        public void Save(ClientCertificate certificate)
        {
            var certificates = load();
            // Dropping any earlier entry for the same URL keeps at most one certificate per
            // server; the new one goes to the end of the list.
            certificates.RemoveAll(c => c.ServerUrl == certificate.ServerUrl);
            certificates.Add(certificate);
            Preferences.Set(_certificatesKey, JsonConvert.SerializeObject(certificates));
        }

        public void Delete(string serverUrl)
        {
            var certificates = load();
            certificates.RemoveAll(c => c.ServerUrl == serverUrl);
            Preferences.Set(_certificatesKey, JsonConvert.SerializeObject(certificates));
        }

        static List<ClientCertificate> load()
        {
            // The "[]" default gives an empty list before anything has been saved.
            return JsonConvert.DeserializeObject<List<ClientCertificate>>(Preferences.Get(_certificatesKey, "[]"));
        }
    }

    /// <summary>
    /// A URI with a scheme opens through the launcher; a bare package name names an app, and this phone has no other app installed.
    /// </summary>
    public class AppHandler : IAppHandler
    {
        public async Task<bool> LaunchApp(string uri)
        {
            // A string that does not parse as an absolute URI, such as a bare package name, gives
            // false without opening anything. Otherwise TryOpenAsync reports whether some app
            // could open the URI.
            return Uri.TryCreate(uri, UriKind.Absolute, out var target) && await Launcher.TryOpenAsync(target);
        }
    }

    public class SkypeProvider : ISkypeProvider
    {
        public Task Open(string login, SkypeAction action)
        {
            // For example, login "user1" with SkypeAction.Phone opens "skype:user1?call", and
            // every other action opens "skype:user1?chat".
            return Launcher.TryOpenAsync(new Uri("skype:" + login + "?" + (action == SkypeAction.Phone ? "call" : "chat")));
        }
    }

    public class ApplicationProvider : IApplicationProvider
    {
        public void Close()
        {
            // Ends the activity that last ran OnCreate, so an activity must have been created
            // first.
            MainActivityBase.Current.Finish();
        }
    }

    /// <summary>
    /// The document picker hands over a stream, so the picked file is copied into the cache and that copy's path returned.
    /// </summary>
    public class FilePathProvider : IFilePathProvider
    {
        public async Task<string> PickFileAsync()
        {
            var file = await FilePicker.PickAsync();
            if (file == null)
                return null;
            // The copy keeps the picked file's name, so a later pick with the same name overwrites
            // the earlier copy, because File.Create truncates.
            var path = Path.Combine(await new FileSystemHelper().GetTempFolderPath(), file.FileName);
            // Both streams are disposed before the path is returned, so the copy is complete and
            // closed when the caller opens it.
            using (var source = await file.OpenReadAsync())
            using (var target = File.Create(path))
                await source.CopyToAsync(target);
            return path;
        }
    }
}
