/*
 * Server reply to a form submit: the base request result plus the submitted form data read from
 * "SUBMISSION".
 */
using System.Collections.Generic;

using Common.CoreStandard.Model;

using Newtonsoft.Json;

namespace FormioEngineStandard.Model
{
    public class FormioSubmitResult : RequestResult
    {
        /// <summary>
        /// Данные формы.
        /// </summary>
        [JsonProperty("SUBMISSION")]
        public Dictionary<string, object> Submission { get; set; }
    }
}
