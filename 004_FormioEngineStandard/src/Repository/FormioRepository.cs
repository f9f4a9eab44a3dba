/*
 * Static gateway for the form engine's server calls. Each method builds an anonymous payload with
 * the form code and a properties object, then returns the task from WebServiceHelper.ExecuteLong
 * for a named server method without awaiting it. The strategies call these methods and reshape
 * their replies into JSON for the web view.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.CoreStandard;

using FormioEngineStandard.Model;

using Newtonsoft.Json;

using Xamarin.Essentials;

namespace FormioEngineStandard.Repository
{
    public class FormioRepository
    {
        public static Task<FormInitializationResult> InitializeFormIo(string formCode,
            Dictionary<string, object> additionParams)
        {
            // deviceSizeType is "md" on Android and "lg" on every other platform. The extra
            // parameters are sent as one JSON string, so a null additionParams is sent as the text
            // "null".
            var requestProperties = new Dictionary<string, object>
            {
                { "deviceSizeType", DeviceInfo.Platform == DevicePlatform.Android ? "md" : "lg" },
                { "params", JsonConvert.SerializeObject(additionParams) }
            };

            return WebServiceHelper.ExecuteLong<FormInitializationResult>("FORMIO.GET",
                new { unFormIo = formCode, properties = requestProperties });
        }

        public static Task<FormioSubmitResult> SubmitFormIo(string formCode, string data, string parameters)
        {
            // Unlike initialization, parameters is passed through as an already serialized string,
            // next to the raw submission text.
            var requestProperties = new Dictionary<string, object>
            {
                { "submission", data },
                { "deviceSizeType", DeviceInfo.Platform == DevicePlatform.Android ? "md" : "lg" },
                { "params", parameters }
            };

            return WebServiceHelper.ExecuteLong<FormioSubmitResult>("FORMIO.SUBMIT",
                new { unFormIo = formCode, properties = requestProperties });
        }

        public static Task<Dictionary<string, object>> ItemAutocomplete(string formCode,
            Dictionary<string, object> properties)
        {
            return WebServiceHelper.ExecuteLong<Dictionary<string, object>>("FORMIO.ITEMAUTOCOMPLETE",
                new { unFormIo = formCode, properties });
        }

        public static Task<Dictionary<string, object>> CallCustomEvent(string formCode,
            Dictionary<string, object> properties)
        {
            // The last three calls name the payload members UNFORMIO and PROPERTIES in upper case,
            // while the first three use unFormIo and properties.
            return WebServiceHelper.ExecuteLong<Dictionary<string, object>>("FORMIO.CUSTOMEVENT",
                new { UNFORMIO = formCode, PROPERTIES = properties });
        }

        public static Task<Dictionary<string, object>> AddContent(string formCode, Dictionary<string, object> properties)
        {
            return WebServiceHelper.ExecuteLong<Dictionary<string, object>>("FORMIO.ADDCONTENT",
                new { UNFORMIO = formCode, PROPERTIES = properties });
        }

        public static Task<DownloadContentRequestResult> DownloadContent(string formCode,
            Dictionary<string, object> properties)
        {
            return WebServiceHelper.ExecuteLong<DownloadContentRequestResult>("FORMIO.DOWNLOADCONTENT",
                new { UNFORMIO = formCode, PROPERTIES = properties });
        }
    }
}
