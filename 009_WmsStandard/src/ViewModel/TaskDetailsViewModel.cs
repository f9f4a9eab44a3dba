/*
 * Gives a details page one observable list of attachment view models, created empty at
 * construction.
 */
using Common.CoreStandard.ViewModel;

using Common.CoreStandard.Tools;

namespace WmsStandard.ViewModel
{
	public class TaskDetailsViewModel : BaseViewModel
	{
		public ObservableCollectionFast<AttachmentViewModel> Originals { get; }

		public TaskDetailsViewModel()
		{
			Originals = new ObservableCollectionFast<AttachmentViewModel>();
		}

	}
}
