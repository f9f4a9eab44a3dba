/*
 * Page typed to FormioViewModel, which hands the supplied view model to its base page.
 */
namespace FormioEngineStandard.View
{
    public class FormioPageXaml : Common.CoreStandard.ViewModel.BaseContentPage<ViewModel.FormioViewModel>
    {
        public FormioPageXaml(ViewModel.FormioViewModel viewModel) : base(viewModel)
        {
        }
    }
}
