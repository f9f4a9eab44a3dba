/*
 * Enumerates the kinds a custom field's Type property can hold.
 */
namespace WmsStandard.Model
{
    public enum DataType
    {
        NumericEntry,
        TextEntry,
        DatePicker,
        Switch,
        AutoComplete,
        Expression,
        Default,
        MultiSelection
    }
}
