using Common.CoreStandard.ViewModel;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Page type bound to AuthenticationViewModel through the BaseContentPage generic argument.
    /// </summary>
    public class LoginPageXaml : BaseContentPage<AuthenticationViewModel>
    {
        public LoginPageXaml(AuthenticationViewModel viewModel)
            : base(viewModel)
        {
        }
    }
}
