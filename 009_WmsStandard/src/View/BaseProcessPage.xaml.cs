/*
 * Builds a tabbed page with one ProcessPage per ProcessesViewModel, ordered by
 * ProcessProperties.SortProcess and titled with each view model's TitleText. The group title comes
 * from the first view model in input order, not sorted order.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Xaml;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
	/// <summary>
	/// Ui to display processes
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseProcessPage : BaseProcessPageXaml
	{
		/// <summary>
		/// Create process ui for existing processes
		/// </summary>
		/// <param name="processViewModels"></param>
		public BaseProcessPage(IEnumerable<ProcessesViewModel> processViewModels)
		{
			InitializeComponent();

			// The list is built once, so the input is enumerated a single time for both the loop
			// and the title.
			var processes = processViewModels.ToList();

			foreach (var viewModel in from a in processes orderby a.ProcessProperties.SortProcess select a)
			{
				var title = viewModel.TitleText;
				var page = new ProcessPage(viewModel) { Title = title };
				Children.Add(page);
			}

			// The title is null when no processes are given.
			Title = processes.FirstOrDefault()?.ProcessProperties.ProcessGroupName;
			CurrentPage = Children.FirstOrDefault();
		}

		/// <summary>
		/// Unsubscribe
		/// </summary>
		public override void UnsubscribeFromMessages()
		{
			foreach (var page in Children)
			{
				// Children that are not ProcessPage are skipped.
				var childPage = page as ProcessPage;
				childPage?.UnsubscribeFromMessages();
			}
		}
	}
}
