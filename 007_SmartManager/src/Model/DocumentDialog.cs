/*
 * JSON result of a document move: success flag, log text, whether to hide the document, its edit
 * date and optional dialog parameters. The dialog's Result has no JSON mapping, so only local code
 * sets it.
 */
using Newtonsoft.Json;
using System;

namespace SmartManager.Model
{
    public class DocumentDialogParams
    {
        [JsonProperty("DIALOG")]
        public string DialogType { get; set; }

        [JsonProperty("MESSAGE")]
        public string Message { get; set; }

        public bool Result { get; set; }
    }

    public class DocumentMoveResult
    {
        [JsonProperty("SUCCESS")]
        public bool Success { get; set; }

        [JsonProperty("LOG")]
        public string Log { get; set; }

        [JsonProperty("HIDEDOC")]
        public bool HideDoc { get; set; }

        [JsonProperty("DATE_K")]
        public DateTime DateEdit { get; set; }

        [JsonProperty("PARAMS")]
        public DocumentDialogParams DialogParams { get; set; }
    }
}
