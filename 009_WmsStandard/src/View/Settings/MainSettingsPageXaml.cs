/*
 * Settings page typed to SettingsViewModel through the generic base page.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.View.SettingsPages
{
    public class MainSettingsPageXaml : BaseContentPage<SettingsViewModel>
    {
        /// <summary>
        /// Adds no setup beyond the parameterless base constructor.
        /// </summary>
        public MainSettingsPageXaml() : base()
        {

        }

    }
}
