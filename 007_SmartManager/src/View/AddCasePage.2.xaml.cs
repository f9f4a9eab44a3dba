using Common.CoreStandard.Service;
using Common.CoreStandard.SmartManager.ViewModel;
using SmartManager.ViewModel;
using Common.CoreStandard.ViewModel;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    /// <summary>
    /// XAML is compiled at build time; all behaviour comes from BaseContentPage bound to
    /// AddCaseViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AddCasePageXaml : BaseContentPage<AddCaseViewModel>
    {
       
    }
}
