/*
 * Turns an autocomplete lookup from the form into a server call and returns the best match and the
 * candidate list as JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using FormioEngineStandard.Repository;

using Newtonsoft.Json;

namespace FormioEngineStandard.Strategy
{
    public class FormioAutocompleteStrategy : IFormioActionStrategy
    {
        public async Task<string> Exec(FormioActionStrategyParams formioActionStrategyParams)
        {
            var additionParams = formioActionStrategyParams.Data;

            // Renames the form's camelCase keys to the server's upper-case ones. Absent values
            // default to an empty string, except countRowToSelect, which defaults to 0, and
            // submission, which defaults to the empty JSON object "{}". For Data
            // {"key":"city","searchValue":"Ber"}, only FIELDID and SEARCHVALUE carry values.
            var propertyParams = new Dictionary<string, object>
            {
                { "FIELDID", additionParams.TryGetValue("key", out var key) ? key : string.Empty },
                { "TABLENAME", additionParams.TryGetValue("dataTable", out var dataTable) ? dataTable : string.Empty },
                { "FIELDNAME", additionParams.TryGetValue("dataTableFieldName", out var dataTableFieldName) ? dataTableFieldName : string.Empty },
                { "FIELDCODE", additionParams.TryGetValue("dataTableFieldCode", out var dataTableFieldCode) ? dataTableFieldCode : string.Empty },
                { "ADDITIONALCONDITION", additionParams.TryGetValue("additionalCondition", out var additionalCondition) ? additionalCondition : string.Empty },
                { "COUNTROETOSELECT", additionParams.TryGetValue("countRowToSelect", out var countRowToSelect) ? countRowToSelect : 0 },
                { "SEARCHVALUE", additionParams.TryGetValue("searchValue", out var searchValue) ? searchValue : string.Empty },
                { "SUBMISSION", additionParams.TryGetValue("submission", out var submission) ? submission : "{}" }
            };

            var resultInfo = await FormioRepository.ItemAutocomplete(formioActionStrategyParams.FormCode, propertyParams);

            // Only MOSTSUITABLEVALUE and VALUES are read from the reply, each null when missing;
            // any other reply keys are dropped.
            return JsonConvert.SerializeObject(
                new Dictionary<string, object>
                {
                    { "mostSuitableValue", resultInfo.TryGetValue("MOSTSUITABLEVALUE", out var mostSuitableValue) ? mostSuitableValue : null },
                    { "values", resultInfo.TryGetValue("VALUES", out var values) ? values : null }
                });
        }
    }
}
