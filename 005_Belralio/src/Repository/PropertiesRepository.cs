/*
 * Loads the server properties and reports page views together with device, platform and app
 * version details.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Interfaces;
using Belralio.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Belralio.Repository
{
    public static class PropertiesRepository
    {
        /// <summary>
        /// Sends an empty object, so the request has no parameters, and reads the response straight
        /// into Properties.
        /// </summary>
        public static Task<Properties> LoadProperties()
        {
            return WebServiceHelper.Execute<Properties>("EVENTS.PROPERTIES.GET", new object());
        }

        /// <summary>
        /// Returns void and hands back nothing from ExecuteNonQuery, so the caller gets no result
        /// from the report. metadata defaults to null and is then sent as null.
        /// </summary>
        public static void TrackPage(string currentChannelCode, string page, Dictionary<string, string> metadata = null)
        {
            // Creates a new VersionProvider on every call. DeviceInfo from Xamarin.Essentials
            // supplies the platform, OS version string and device model sent below.
            var versionName = new VersionProvider().VersionName;

            WebServiceHelper.ExecuteNonQuery("EVENTS.TRACKPAGE",
                new
                {
                    APPID = ApplicationBase.Current.AppId, CHANNELCODE = (currentChannelCode?.ToUpper()), PAGE = page,
                    DEVICEPLATFORM = DeviceInfo.Platform.ToString(), DEVICEPLATFORMVERSION = DeviceInfo.VersionString,
                    DEVICE = DeviceInfo.Model, VERSION = versionName, METADATA = metadata
                });
        }
    }
}
