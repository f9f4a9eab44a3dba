using WmsStandard.Helpers;
using WmsStandard.Resources;
using WmsStandard.ViewModel;
using Common.CoreStandard.FormBuilder;
using Common.CoreStandard.Helper.ExtServices;
using Common.CoreStandard.ViewModel;
using WmsStandard.Helpers.GridsAndLists;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.ZPLPrinting.Helpers;
using WmsStandard.DropIn;

namespace WmsStandard.View.Settings
{
    /// <summary>
    /// Settings page bound to SettingsViewModel through BaseContentPage; it defines no content or
    /// behavior of its own.
    /// </summary>
    public class PrintSettingsPageXaml : BaseContentPage<SettingsViewModel>
    {
        /// <summary>
        /// The constructor sets no content or bindings here.
        /// </summary>
        public PrintSettingsPageXaml()
        {
        }
    }
}
