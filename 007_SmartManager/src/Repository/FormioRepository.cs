/*
 * Wraps the FORMIO server methods for loading and submitting forms and for autocomplete,
 * custom-event and content calls. All of them go through WebServiceHelper.ExecuteLong with the
 * form code and a parameter object. Loading and submitting add a deviceSizeType of md on Android
 * and lg on every other platform, while the other calls pass the caller's dictionary through
 * unchanged. The two small classes at the end describe the JSON shape of the download reply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Newtonsoft.Json;
using SmartManager.Model;
using Xamarin.Essentials;

namespace SmartManager.Repository
{
    public class FormioRepository
    {
        public static Task<FormInitializationResult> InitializeFormIo(string formCode, Dictionary<string, object> additionParams)
        {
            // additionParams is serialized to a JSON string here, so the server receives params as
            // text. SubmitFormIo, by contrast, expects its caller to pass params already in that
            // text form.
            var req = new Dictionary<string, object>
            {
                ["deviceSizeType"] = DeviceInfo.Platform == DevicePlatform.Android ? "md" : "lg",
                ["params"] = JsonConvert.SerializeObject(additionParams)
            };

            return WebServiceHelper.ExecuteLong<FormInitializationResult>("FORMIO.GET", new
            {
                formCode = formCode,
                parameters = req
            });
        }

        /// <summary>
        /// data and parameters are sent exactly as given; unlike InitializeFormIo, nothing is
        /// serialized here.
        /// </summary>
        public static Task<FormioSubmitResult> SubmitFormIo(string formCode, string data, string parameters)
        {
            var req = new Dictionary<string, object>
            {
                ["submission"] = data,
                ["deviceSizeType"] = DeviceInfo.Platform == DevicePlatform.Android ? "md" : "lg",
                ["params"] = parameters
            };

            return WebServiceHelper.ExecuteLong<FormioSubmitResult>("FORMIO.SUBMIT", new
            {
                formCode = formCode,
                parameters = req
            });
        }

        /// <summary>
        /// The caller's dictionary is sent under parameters here, whereas the custom-event, add and
        /// download calls send theirs under properties.
        /// </summary>
        public static Task<Dictionary<string, object>> ItemAutocomplete(string formCode, Dictionary<string, object> properties)
        {
            return WebServiceHelper.ExecuteLong<Dictionary<string, object>>("FORMIO.ITEMAUTOCOMPLETE", new
            {
                formCode = formCode,
                parameters = properties
            });
        }

        public static Task<Dictionary<string, object>> CallCustomEvent(string formCode, Dictionary<string, object> properties)
        {
            return WebServiceHelper.ExecuteLong<Dictionary<string, object>>("FORMIO.CUSTOMEVENT", new
            {
                formCode = formCode,
                properties = properties
            });
        }

        public static Task<Dictionary<string, object>> AddContent(string formCode, Dictionary<string, object> properties)
        {
            return WebServiceHelper.ExecuteLong<Dictionary<string, object>>("FORMIO.ADDCONTENT", new
            {
                formCode = formCode,
                properties = properties
            });
        }

        public static Task<DownloadContentRequestResult> DownloadContent(string formCode, Dictionary<string, object> properties)
        {
            return WebServiceHelper.ExecuteLong<DownloadContentRequestResult>("FORMIO.DOWNLOADCONTENT", new
            {
                formCode = formCode,
                properties = properties
            });
        }
    }

    /// <summary>
    /// Holds the reply of FORMIO.DOWNLOADCONTENT. The JsonProperty names map the server's
    /// camel-case fields, and DownloadContentParams carries the url field.
    /// </summary>
    public class DownloadContentRequestResult
    {
        [JsonProperty("requestResult")]
        public RequestResult RequestResult { get; set; }

        [JsonProperty("downloadContentParams")]
        public DownloadContentParams DownloadContentParams { get; set; }
    }

    public class DownloadContentParams
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
