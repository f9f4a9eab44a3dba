/*
 * Syncfusion check box that also holds a name and default value.
 */
using Syncfusion.XForms.Buttons;

namespace WmsStandard.Model
{
    public class CustomSfCheckBox : SfCheckBox
    {
        public string Name { get; set; }
        public object DefaultValue { get; set; }
    }
}
