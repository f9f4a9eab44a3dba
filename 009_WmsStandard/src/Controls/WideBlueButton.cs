/*
 * Syncfusion button whose constructor sets the requested height to 60.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace WmsStandard.Controls
{
    public class WideBlueButton : SfButton
    {
        public WideBlueButton()
        {
            HeightRequest = 60;
        }
    }
}
