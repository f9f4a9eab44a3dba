/*
 * Runs a named custom form event on the server and relays the updated form state back as JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.CoreStandard.Helpers;
using Common.CoreStandard.Properties;

using FormioEngineStandard.Repository;

using Newtonsoft.Json;

namespace FormioEngineStandard.Strategy
{
    internal class FormioCustomEventStrategy : IFormioActionStrategy
    {
        public async Task<string> Exec(FormioActionStrategyParams formioActionStrategyParams)
        {
            var additionParams = formioActionStrategyParams.Data;

            // Passes the event code and the form's current components, submission, params, display
            // and settings under upper-case keys. Only the event code defaults to an empty string;
            // the rest default to null. DEVICESIZETYPE is fixed at "md" on every platform, whereas
            // the repository's own calls pick "md" only on Android.
            var requestParams = new Dictionary<string, object>
            {
                { "EVENTCODE", additionParams.TryGetValue("customEventCode", out var eventCode) ? eventCode : string.Empty },
                { "COMPONENTS", additionParams.TryGetValue("components", out var components) ? components : null },
                { "SUBMISSION", additionParams.TryGetValue("submission", out var submission) ? submission : null },
                { "PARAMS", additionParams.TryGetValue("params", out var prms) ? prms : null },
                { "DISPLAY", additionParams.TryGetValue("display", out var display) ? display : null },
                { "SETTINGS", additionParams.TryGetValue("settings", out var settings) ? settings : null },
                { "DEVICESIZETYPE", "md" }
            };

            // The call is wrapped by ExecuteWithLoading with the Loading resource text before
            // being awaited.
            var resultInfo = await FormioRepository.CallCustomEvent(formioActionStrategyParams.FormCode, requestParams)
                .ExecuteWithLoading(Resources.Loading);

            // Each reply key maps to a camelCase name. success defaults to false, the two message
            // keys and display default to an empty string, and settings, components, submission
            // and properties default to null.
            return JsonConvert.SerializeObject(
                new Dictionary<string, object>
                {
                    { "success", resultInfo.TryGetValue("SUCCESS", out var success) ? success : false },
                    { "successMessage", resultInfo.TryGetValue("SUCCESSMESSAGE", out var successMessage) ? successMessage : string.Empty },
                    { "errorMessage", resultInfo.TryGetValue("ERRORMESSAGE", out var errorMessage) ? errorMessage : string.Empty },
                    { "display", resultInfo.TryGetValue("DISPLAY", out var d) ? d : string.Empty },
                    { "settings", resultInfo.TryGetValue("SETTINGS", out var s) ? s : null },
                    { "components", resultInfo.TryGetValue("COMPONENTS", out var c) ? c : null },
                    { "submission", resultInfo.TryGetValue("SUBMISSION", out var sb) ? sb : null },
                    { "properties", resultInfo.TryGetValue("PROPERTIES", out var p) ? p : null }
                });
        }
    }
}
