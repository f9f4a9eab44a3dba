/*
 * Nullable date picker implementing ICustomField that also holds a name, required flag, data type,
 * default value and a WasCleaned flag.
 */
using Common.CoreStandard.Controls;

namespace WmsStandard.Model
{
    public class CustomDatePicker : NullableDatePicker, ICustomField
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public DataType Type { get; set; }
        public object DefaultValue { get; set; }
        public bool WasCleaned { get; set; }
    }
}
