using System.Threading.Tasks;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Repository
{
    public static class LocationRepository
    {
        /// <summary>
        /// The location tracking set on the server for this device.
        /// </summary>
        public static Task<LocationTrackingParameters> GetTrackingParameters(string macAddress)
        {
            return WebServiceHelper.Execute<LocationTrackingParameters>("LOCATION.GETTRACKINGPARAMETERS", new { MACADDRESS = macAddress });
        }
    }
}
