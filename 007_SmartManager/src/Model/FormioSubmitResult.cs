/*
 * Extends RequestResult with the submitted form values, keyed by field name.
 */
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace SmartManager.Model
{
    public class FormioSubmitResult : RequestResult
    {
        /// <summary>
        /// Values are typed as object, so each entry keeps whatever JSON type it had.
        /// </summary>
        [JsonProperty("SUBMISSION")] public Dictionary<string, object> Submission { get; set; }
    }
}
