/*
 * Mobile ID sign-in page. Its own view model only supplies the title, while the sign-in layout is
 * bound to a separate SignatureLoginViewModel fixed to the Mobile ID sign type. When that model
 * raises SignedIn, the page pops itself and sends "AuthenticationComplete" through
 * MessagingCenter.
 */
using System.Linq;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Sign-in by Mobile ID: the phone's operator signs the sign-in data, as on the signature sign-in page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobileIDPage : MobileIDPageXaml
    {
        public MobileIDPage()
        {
            ViewModel.Title = $"{AppResources.SignInBy} {AppResources.SignTypeMobileIdName}";
            InitializeComponent();

            var signInViewModel = new SignatureLoginViewModel();
            // First throws InvalidOperationException if SignTypes has no Mobile ID entry.
            signInViewModel.SelectedSignType = signInViewModel.SignTypes.First(signType => signType.SignType == SignType.MobileId);
            signInViewModel.SignedIn += (sender, args) =>
            {
                // The pop is not awaited, so the message below is sent while the page is still
                // leaving.
                Navigation.PopAsync();
                MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
            };
            // Only SignInLayout takes this context; the rest of the page stays bound to
            // MobileIDPageViewModel.
            SignInLayout.BindingContext = signInViewModel;
        }
    }

    public class MobileIDPageXaml : BaseContentPage<MobileIDPageViewModel>
    {
    }
}
