/*
 * Forwards an add-content request to the server and returns its reply as camelCase JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using FormioEngineStandard.Repository;

using Newtonsoft.Json;

namespace FormioEngineStandard.Strategy
{
    internal class FormioAddContentStrategy : IFormioActionStrategy
    {
        public async Task<string> Exec(FormioActionStrategyParams formioActionStrategyParams)
        {
            var additionParams = formioActionStrategyParams.Data;

            // Missing keys fall back to an empty string, or to null for params. For Data
            // {"fileName":"a.pdf"} the payload is fileName "a.pdf", storage "" and params null.
            var propertyParams = new Dictionary<string, object>
            {
                { "fileName", additionParams.TryGetValue("fileName", out var fileName) ? fileName : string.Empty },
                { "storage", additionParams.TryGetValue("storage", out var storage) ? storage : string.Empty },
                { "params", additionParams.TryGetValue("params", out var p) ? p : null }
            };

            var resultInfo = await FormioRepository.AddContent(formioActionStrategyParams.FormCode, propertyParams);
            // A null server reply yields an empty string. Otherwise, absent SUCCESS, URL and
            // PARAMS become false, an empty string and null.
            if (resultInfo == null) return string.Empty;

            return JsonConvert.SerializeObject(
                new Dictionary<string, object>
                {
                    { "success", resultInfo.TryGetValue("SUCCESS", out var s) ? s : false },
                    { "url", resultInfo.TryGetValue("URL", out var url) ? url : string.Empty },
                    { "params", resultInfo.TryGetValue("PARAMS", out var outp) ? outp : null }
                });
        }
    }
}
