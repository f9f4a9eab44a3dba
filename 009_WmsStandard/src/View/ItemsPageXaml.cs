/*
 * Non-generic base page that ties BaseContentPage to ProcessPositionsTypeViewModel, passing a
 * supplied view model to the base constructor.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.Controls;
using WmsStandard.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.View
{
	public class ItemsPageXaml : BaseContentPage<ProcessPositionsTypeViewModel>
	{
		public ItemsPageXaml(ProcessPositionsTypeViewModel processViewModel) : base(processViewModel)
		{

		}

		protected ItemsPageXaml()
		{
		}
	}
}
