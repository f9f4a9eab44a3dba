/*
 * Fixes the generic base content page to the analytics details view model and passes that model to
 * the base constructor.
 */
using Common.CoreStandard.ViewModel;
using SmartManager.ViewModel;

namespace SmartManager.View
{
    public class AnalyticsDetailsPageXaml : BaseContentPage<AnalyticsDetailsPageViewModel>
    {
        public AnalyticsDetailsPageXaml(AnalyticsDetailsPageViewModel viewModel) : base(viewModel)
        {
        }
    }
}
