/*
 * Builds the settings screen as a tabbed page. The constructor creates the main, print and scan
 * settings tabs with localized titles and adds them in that order.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.Resources;
using WmsStandard.ViewModel;
using Xamarin.Forms.Xaml;

namespace WmsStandard.View.SettingsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseSettingsPage : BaseSettingsPageXaml
    {
        public BaseSettingsPage()
        {
            InitializeComponent();

            var mainSettingsPage = new MainSettingsPage()
            {
                Title = WmsResources.MainSettings,
            };

            var printSettingsPage = new PrintSettingsPage()
            {
                Title = WmsResources.PrintSettings
            };

            var scanSettingsPage = new ScanSettingsPage()
            {
                Title = WmsResources.ScanSettings
            };

            // Tabs appear in the order they are added here.
            Children.Add(mainSettingsPage);
            Children.Add(printSettingsPage);
            Children.Add(scanSettingsPage);
        }
    }

    /// <summary>
    /// Closes BaseTabbedPage over SettingsViewModel, so BaseSettingsPage derives from a non-generic
    /// type.
    /// </summary>
    public class BaseSettingsPageXaml : BaseTabbedPage<SettingsViewModel>
    {
    }
}
