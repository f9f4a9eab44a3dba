using Common.CoreStandard.ViewModel;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    /// <summary>
    /// Non-generic, non-partial subclass that gives the main page a concrete base type for its
    /// XAML.
    /// </summary>
    public class MainPageXaml : MainPageBase
    {
        public MainPageXaml()
        {
        }
    }
}
