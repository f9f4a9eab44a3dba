/*
 * Builds a tabbed page with one ItemsPage tab per item type in the process view model's
 * ProcessItemProperties, each backed by a new ProcessPositionsTypeViewModel. The first constructor
 * shows top-level types, those with no ParentItemType. The second shows the types whose
 * ParentItemType equals a parent item's Type. Level reads the first tab's view model, so its value
 * depends on which tabs exist when it is read. UnsubscribeFromMessages passes the call on to every
 * ItemsPage tab.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WmsStandard.Model;
using WmsStandard.Resources;
using WmsStandard.Tools;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
	/// <summary>
	/// Ui to display process item option 
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseItemsPage : BaseItemsPageXaml, IHierarchyPage
	{
		/// <summary>
		/// Hierarchy level
		/// </summary>
		public int Level => ((ProcessPositionsTypeViewModel) base.Children.FirstOrDefault()?.BindingContext)?.Level ?? 1;

		/// <summary>
		/// Create ui for the process
		/// </summary>
		/// <param name="processViewModel"></param>
		public BaseItemsPage(ProcessViewModel processViewModel) : base(processViewModel) 
		{
			InitializeComponent();

			// Keeps only entries whose ParentItemType is null, empty or whitespace, which makes
			// them the top level of the hierarchy.
			var itemPropertiesList =
				from itemProperties in processViewModel.ProcessItemProperties
				where string.IsNullOrWhiteSpace(itemProperties.Value.ParentItemType)
				select itemProperties;

			// Tabs are ordered by SortOrder, and ties are broken by Name.
			foreach (var itemProperties in from item in itemPropertiesList orderby item.Value.SortOrder,
				item.Value.Name select item)
			{
				var title = itemProperties.Value.Name;
				var processPositionType = new ProcessPositionType
				{
					Id =  itemProperties.Key,
					Name = itemProperties.Key
				};

				// No parent item is passed because these are top-level types.
				var processItemsViewModel = 
					new ProcessPositionsTypeViewModel(processViewModel, processPositionType, itemProperties.Value, null)
					{
						CellarRuleList = itemProperties.Value.CellarRuleList
					};

				var itemPageTemp = new ItemsPage(processItemsViewModel)
				{
					Title = string.IsNullOrWhiteSpace(title) ? itemProperties.Key : title ,		
					Icon = (FileImageSource)(Device.RuntimePlatform == "iOS" ? (processViewModel.TabImages.ContainsKey(itemProperties.Key) ? processViewModel.TabImages[itemProperties.Key] : "tabsample.png") : string.Empty) 
				};
				Children.Add(itemPageTemp);
			}

			// When nothing matched, CurrentPage is set to null.
			CurrentPage = Children.FirstOrDefault();

			// This runs after the tabs are added, so Level reflects the first tab. Navigation is
			// passed as a lambda, so it is read each time it is needed.
			HierarchyNavigation = new HierarchyNavigation(() => Navigation, Level);
		}

		/// <summary>
		/// Create ui for the process and parent item
		/// </summary>
		/// <param name="viewModel"></param>
		/// <param name="parentItem"></param>
		public BaseItemsPage(ProcessViewModel viewModel, ItemViewModel parentItem) : base(viewModel)
		{
			InitializeComponent();
			Title = parentItem.Title;

			// Matching is exact, and tabs keep the enumeration order of ProcessItemProperties with
			// no sorting.
			foreach (var itemProperties in from itemProperties in viewModel.ProcessItemProperties
				where itemProperties.Value.ParentItemType == parentItem.Type select itemProperties)
			{
				var title = itemProperties.Value.Name;
				// Level is read before this tab is added. For the first tab, Children is still
				// empty, so it gets the fallback value 1.
				var itemPageTemp = new ItemsPage(
					new ProcessPositionsTypeViewModel
					(viewModel, new ProcessPositionType { Id = itemProperties.Key, Name = itemProperties.Key }, itemProperties.Value, parentItem)
					{ Level = Level })
				{
					Title = string.IsNullOrWhiteSpace(title) ? itemProperties.Key : title,	
					Icon = (FileImageSource)(Device.RuntimePlatform == "iOS" ? (viewModel.TabImages.ContainsKey(itemProperties.Key) ? viewModel.TabImages[itemProperties.Key] : "tabsample.png") : string.Empty) 
				};
				Children.Add(itemPageTemp);
			}

			CurrentPage = Children.FirstOrDefault();

			// The Edit button is added only when CompareEx matches ChildrenOpeningType against
			// "C". Pressing it sends the parent item with the OpenItem message.
			if (Common.CoreStandard.Tools.Text.CompareEx(parentItem.ChildrenOpeningType, "C"))
				ToolbarItems.Add(new ToolbarItem
				{
					Text = WmsResources.Edit,
					IconImageSource = ImageSource.FromFile("newhub.png"),
					Command = new Command(()=>MessagingCenter.Send(parentItem, Messages.OpenItem))
				});
		}

		/// <summary>
		/// Unsubscribe
		/// </summary>
		public override void UnsubscribeFromMessages()
		{
			foreach (var page in Children)
			{
				// Children that are not ItemsPage are skipped.
				var childPage = page as ItemsPage;
				childPage?.UnsubscribeFromMessages();
			}
		}

		/// <summary>
		/// Hierarchy navigation
		/// </summary>
		public HierarchyNavigation HierarchyNavigation { get; set; }
	}
}
