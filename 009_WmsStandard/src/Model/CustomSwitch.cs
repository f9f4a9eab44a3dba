/*
 * Xamarin.Forms switch that also holds a name, data type and default value.
 */
using System;
using Xamarin.Forms;

namespace WmsStandard.Model
{
    public class CustomSwitch : Switch
    {
        public string Name { get; set; }
        public DataType Type { get; set; }
        public object DefaultValue { get; set; }
    }
}
