using Common.CoreStandard.ViewModel;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Page type bound to one web-service address through the BaseContentPage generic argument.
    /// </summary>
    public class UrlEditPageXaml : BaseContentPage<UrlSettingsViewModel.WebServiceURLViewModel>
    {
        public UrlEditPageXaml()
        {
        }

        public UrlEditPageXaml(UrlSettingsViewModel.WebServiceURLViewModel viewModel)
            : base(viewModel)
        {
        }
    }
}
