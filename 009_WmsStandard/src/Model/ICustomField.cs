/*
 * Internal contract for a field with a name, a required flag and a DataType.
 */
namespace WmsStandard.Model
{
    internal interface ICustomField
    {
        string Name { set; get; }
        bool IsRequired { set; get; }
        DataType Type { set; get; }
    }
}
