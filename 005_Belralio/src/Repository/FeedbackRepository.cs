/*
 * Reads the list of appeal entries and sends one feedback message together with the application id
 * and device details, both through WebServiceHelper.Execute.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Belralio.Model;

namespace Belralio.Repository
{
    public static class FeedbackRepository
    {
        /// <summary>
        /// Sends an empty object, so the request carries no parameters. The response is read as a
        /// plain list of Appeal, not as a RequestResult wrapper.
        /// </summary>
        public static Task<List<Appeal>> RetreiveAppeals()
        {
            return WebServiceHelper.Execute<List<Appeal>>("EVENTS.RETREIVEAPPEALS", new object());
        }

        /// <summary>
        /// Takes APPID from ApplicationBase.Current, so that object must exist when this runs. The
        /// other five fields are passed through exactly as the caller supplies them.
        /// </summary>
        public static Task<RequestResult> Send(int messageType, string messageText, string platformName,
            string platformVersion, string deviceModel)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.SENDAPPEAL",
                new
                {
                    APPID = ApplicationBase.Current.AppId,
                    MESSAGETYPE = messageType,
                    MESSAGETEXT = messageText,
                    DEVICEPLATFORM = platformName,
                    DEVICEPLATFORMVERSION = platformVersion,
                    MODEL = deviceModel
                });
        }
    }
}
