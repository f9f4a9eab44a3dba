// Stand-in for Xamarin.Essentials DeviceInfo, DevicePlatform, DeviceDisplay and VersionTracking: the app runs as an Android app on this machine.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version => Environment.OSVersion.Version;
        public static string VersionString => Version.ToString();
        public static string Model => Environment.MachineName;
    }

    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left._name == right._name;
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left._name != right._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && other == this;
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
    }

    public static class DeviceDisplay
    {
        // A phone's display, 1080 pixels wide.
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width) => Width = width;
        public double Width { get; }
    }

    /// <summary>The app's version is the entry assembly's: CurrentVersion is its first three parts, CurrentBuild the fourth.</summary>
    public static class VersionTracking
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version;
        public static string CurrentVersion => Version.ToString(3);
        public static string CurrentBuild => Version.Revision.ToString();
    }
}
