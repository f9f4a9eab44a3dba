/*
 * Nullable time picker implementing ICustomField, holding a name, required flag, data type and
 * default value like CustomDatePicker.
 */
using Common.CoreStandard.Controls;

namespace WmsStandard.Model
{
    public class CustomTimePicker : NullableTimePicker, ICustomField
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public DataType Type { get; set; }
        public object DefaultValue { get; set; }
    }
}
