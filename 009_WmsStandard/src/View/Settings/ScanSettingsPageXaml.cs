/*
 * A page class on BaseContentPage typed with SettingsViewModel, adding no members.
 */
namespace WmsStandard.View.SettingsPages
{
    public class ScanSettingsPageXaml : Common.CoreStandard.ViewModel.BaseContentPage<WmsStandard.ViewModel.SettingsViewModel> { }
}
