/*
 * Styles a Syncfusion text input layout for a content field: every field gets transparent
 * backgrounds, and only required, enabled fields also get a one-unit border in a fixed color and
 * the required-field helper text.
 */
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using WmsStandard.Model;
using WmsStandard.Resources;

namespace WmsStandard.Helpers
{
    public static class FieldTuner
    {
        public static void SetBorderForRequiredField(ContentField field, SfTextInputLayout layout)
        {
            layout.BackgroundColor = Color.Transparent;
            layout.ContainerBackgroundColor = Color.Transparent;

            // Optional or disabled fields stop here, keeping the layout's default strokes and
            // showing no helper text.
            if (!field.Required || !field.Enabled)
            {
                return;
            }

            layout.FocusedStrokeWidth = (float)1;
            layout.UnfocusedStrokeWidth = (float)1;
            layout.UnfocusedColor = Color.FromHex("#820A47");
            layout.FocusedColor = Color.FromHex("#820A47");
            layout.ReserveSpaceForAssistiveLabels = true;
            layout.HelperText = WmsResources.RequiredFieldHint;
        }
    }
}
