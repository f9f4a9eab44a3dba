/*
 * Submits the form's data to the server, runs the after-submit callback, then returns success and
 * the messages as JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using FormioEngineStandard.Repository;

using Newtonsoft.Json;

namespace FormioEngineStandard.Strategy
{
    internal class FormioSubmitStrategy : IFormioActionStrategy
    {
        public async Task<string> Exec(FormioActionStrategyParams formioActionStrategyParams)
        {
            var additionParams = formioActionStrategyParams.Data;
            // submissionData is passed on as text via ToString, or as null when absent. The form
            // properties string is sent as the params.
            string submissionData = additionParams.TryGetValue("submissionData", out var sd) ? sd.ToString() : null;

            var submitResult = await FormioRepository.SubmitFormIo(formioActionStrategyParams.FormCode,
                submissionData, formioActionStrategyParams.FormProperties);

            // The callback receives the full result, including the submission data, before the
            // reduced JSON is returned.
            formioActionStrategyParams.AfterFormSubmitAction?.Invoke(submitResult);

            return JsonConvert.SerializeObject(
                new Dictionary<string, object>
                {
                    { "success", submitResult.Success },
                    { "successMessage", submitResult.SuccessMessage },
                    { "errorMessage", submitResult.ErrorMessage }
                });
        }
    }
}
