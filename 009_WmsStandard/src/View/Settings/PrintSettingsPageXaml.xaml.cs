/*
 * Declares a Xamarin.Forms page typed by its generic base to SettingsViewModel, adding no behavior
 * of its own.
 */
using WmsStandard.Helpers;
using WmsStandard.Resources;
using WmsStandard.ViewModel;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WmsStandard.View.SettingsPages
{
    public class PrintSettingsPageXaml : BaseContentPage<SettingsViewModel>
    {
        /// <summary>
        /// Empty body, so construction does only what the implicitly called base constructor does.
        /// </summary>
        public PrintSettingsPageXaml()
        {
        }
    }
}
