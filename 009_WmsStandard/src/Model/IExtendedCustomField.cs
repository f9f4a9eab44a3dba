/*
 * Extends ICustomField with display text, a placeholder and an untyped default value.
 */
namespace WmsStandard.Model
{
    internal interface IExtendedCustomField : ICustomField
    {
        string FieldText { set; get; }
        string FieldPlaceholder { set; get; }
        object DefaultValue { set; get; }
    }
}
