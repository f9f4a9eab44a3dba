/*
 * Contract exposing an item's content as an observable string-keyed dictionary with no setter.
 */
using Common.CoreStandard.Tools;

namespace WmsStandard.ViewModel
{
    public interface ICellarItem
    {
        ObservableDictionary<string, object> Content { get; }
    }
}
