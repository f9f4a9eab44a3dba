/*
 * Reports the app's current version name and build from Xamarin.Essentials version tracking.
 */
using Xamarin.Essentials;

namespace Common.CoreStandard.Interfaces
{
    public class VersionProvider : IVersionProvider
    {
        public string VersionName
        {
            get
            {
                return VersionTracking.CurrentVersion;
            }
        }

        /// <summary>
        /// AssemblyCode is the build string, not the version name.
        /// </summary>
        public string AssemblyCode
        {
            get
            {
                return VersionTracking.CurrentBuild;
            }
        }
    }
}
