/*
 * A page typed to the add-analytics view model through its generic base, with no setup of its own.
 */
using Common.CoreStandard.Controls;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;
using SmartManager.ViewModel;
using Xamarin.Forms;

namespace SmartManager.View
{
    public class AddAnalyticsPageXaml : BaseContentPage<AddAnalyticsPageViewModel>
    {
        public AddAnalyticsPageXaml()
        {
        }
    }
}
