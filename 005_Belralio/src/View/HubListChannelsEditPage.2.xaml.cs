using Belralio.ViewModel;

namespace Belralio.View
{
	/// <summary>
	/// Fixes the generic page base to HubListViewModel so pages can derive from a non-generic type.
	/// </summary>
	public class HubListChannelsEditPageXaml: BelralioContentPageBase<HubListViewModel>
	{
		public HubListChannelsEditPageXaml(HubListViewModel viewModel)
			: base(viewModel)
		{
		}
	}
}
