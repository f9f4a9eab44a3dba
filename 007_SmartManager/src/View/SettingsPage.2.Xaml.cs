using Common.CoreStandard.ViewModel;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    /// <summary>
    /// Names the generic base over SettingsViewModel as a non-generic type.
    /// </summary>
    public class SettingsPageXaml : BaseContentPage<SettingsViewModel>
    {
        public SettingsPageXaml()
        {
        }

    }
}
