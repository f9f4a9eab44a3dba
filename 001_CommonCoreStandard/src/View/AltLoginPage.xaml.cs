using Common.CoreStandard.ViewModel;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Sign-in with a one-time password sent by SMS or by e-mail.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AltLoginPage : AltLoginPageXaml
    {
        public AltLoginPage(bool isSms)
        {
            ViewModel.IsSms = isSms;
            InitializeComponent();
        }
    }

    public class AltLoginPageXaml : BaseContentPage<AltLoginViewModel>
    {
    }
}
