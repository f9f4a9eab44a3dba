/*
 * Inputs handed to each strategy: the form code, the form properties text, the request's key-value
 * data and an optional after-submit callback.
 */
using System;
using System.Collections.Generic;

namespace FormioEngineStandard.Strategy
{
    public class FormioActionStrategyParams
    {
        public string FormCode { get; set; }

        public string FormProperties { get; set; }

        public Dictionary<string, object> Data { get; set; }

        public Action<Model.FormioSubmitResult> AfterFormSubmitAction { get; set; }
    }
}
