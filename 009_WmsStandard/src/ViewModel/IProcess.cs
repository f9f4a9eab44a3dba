/*
 * Contract for a process holding a replaceable object-keyed AutoCompleteContent dictionary and
 * replaceable observable string-keyed Content.
 */
using System.Collections.Generic;
using Common.CoreStandard.Tools;

namespace WmsStandard.ViewModel
{
    public interface IProcess
    {
        Dictionary<object, object> AutoCompleteContent { get; set; }
        ObservableDictionary<string, object> Content { get; set; }

    }
}
