/*
 * Single-line field built on ExtendedEntry that carries name, required flag, type, length,
 * precision and default value. FieldText and FieldPlaceholder map directly onto Text and
 * Placeholder, matching CustomEditor through IExtendedCustomField.
 */
using Common.CoreStandard.Controls;
using System;

namespace WmsStandard.Model
{
    public class CustomEntry : ExtendedEntry, IExtendedCustomField
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public DataType Type { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public object DefaultValue { get; set; }

        public string FieldText
        {
            get=>Text;
            set=>Text=value;
        }

        public string FieldPlaceholder
        {
            get=>Placeholder;
            set=>Placeholder=value;
        }
    }
}
