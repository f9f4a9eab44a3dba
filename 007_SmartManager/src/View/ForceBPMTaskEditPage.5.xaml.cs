using SmartManager.View.Base;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceBPMTaskEditPage : ForceBPMTaskEditPageXaml
    {
    }

    /// <summary>
    /// Empty non-generic subclass so the XAML root element can name a concrete base type.
    /// </summary>
    public class ForceBPMTaskEditPageXaml : EditTaskPageBase
    {

    }
}
