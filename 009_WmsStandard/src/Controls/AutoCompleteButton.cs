/*
 * A Syncfusion button that carries a field name, caption, required flag and default value, and
 * sets its requested height to 60.
 */
using System;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace WmsStandard.Controls
{
    public class AutoCompleteButton : SfButton
    {
        public String FieldName { get; set; }
        public String FieldCaption { get; set; }
        public Boolean IsRequired { get; set; }
        public String DefaultValue { get; set; }

        public AutoCompleteButton()
        {
            this.HeightRequest = 60;
        }
    }
}
