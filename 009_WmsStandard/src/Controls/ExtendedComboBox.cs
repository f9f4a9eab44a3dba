/*
 * Syncfusion combo box that also carries a field name and a required flag.
 */
using Syncfusion.XForms.ComboBox;

namespace WmsStandard.Controls
{
    public class ExtendedComboBox : SfComboBox
    {
        public string Name { get; set; }
        public bool IsRequired { get; set; }
    }
}
