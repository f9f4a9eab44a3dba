using Common.CoreStandard.ViewModel;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Page type bound to SignatureLoginViewModel through the BaseContentPage generic argument.
    /// </summary>
    public class SignatureLoginPageXaml : BaseContentPage<SignatureLoginViewModel>
    {
    }
}
