using Common.CoreStandard.Controls;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace SmartManager.View
{
	public partial class ForceBPMTaskEditPage : ForceBPMTaskEditPageXaml
	{

		#region attachments

		#region loading
		/// <summary>
		/// Builds the attachments section: a header row (icon, definition name, add target) stacked
		/// above a horizontal list of attachments. All bindings resolve against the inherited
		/// BindingContext, so the context must expose DefinitionName, Key, DefinitionCode,
		/// BusinessObjectKeyType, HasAttachments and Attachments.
		/// </summary>
		protected Xamarin.Forms.View LoadDataTemplate()
		{
			// Header height matches the list height below, 42 on iOS and 46 elsewhere.
			var grid = new Grid() { HeightRequest = Device.RuntimePlatform == Device.iOS ? 42 : 46 };
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
			grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

			// attachment icon
			grid.Children.Add(new ImageButton
			{
				Padding = new Thickness(5),
				Source = "attachement.png",
				IsEnabled = false,
				HeightRequest = 32,
				WidthRequest = 32,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 0, 0);

			// TITLE
			grid.Children.Add(new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand }, 1, 0);
			(grid.Children[1] as Label).SetBinding(Label.TextProperty, new Binding("DefinitionName"));


			// Only this right-hand stack is tappable, so taps on the icon or title do not start
			// adding an attachment.
			var stackLayoutTitle = new StackLayout() { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.Transparent, Padding = new Thickness(0), Spacing = 0, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += onAddAttachmentClicked;
			stackLayoutTitle.GestureRecognizers.Add(tapGestureRecognizer);

			// hidden fields
			var label1 = new Label();
			// Hidden labels keep Key, DefinitionCode and BusinessObjectKeyType inside the tapped
			// view's tree, where the add handler can read them from the sender.
			label1.SetBinding(Label.TextProperty, new Binding("Key"));
			label1.IsVisible = false;
			stackLayoutTitle.Children.Add(label1);

			var label2 = new Label();
			label2.SetBinding(Label.TextProperty, new Binding("DefinitionCode"));
			label2.IsVisible = false;
			stackLayoutTitle.Children.Add(label2);

			var label3 = new Label();
			label3.SetBinding(Label.TextProperty, new Binding("BusinessObjectKeyType"));
			label3.IsVisible = false;
			stackLayoutTitle.Children.Add(label3);

			// ADD legend
			IconView legend = new IconView()
			{

				Margin = new Thickness(19,4),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 32,
				WidthRequest = 32,
				BackgroundColor = Color.Transparent,
				Source = "sm_plus.png"
			};
			// Dynamic resource, so the plus icon follows MainColor if the theme changes at
			// runtime.
			legend.SetDynamicResource(IconView.ForegroundProperty, "MainColor");
			stackLayoutTitle.Children.Add(legend);

			grid.Children.Add(stackLayoutTitle, 2, 0);


			#endregion

			#region attachement list
			var stackLayout = new StackLayout
			{
				StyleId = "attachmetsLayout",
				Spacing = 0
			};

			// The header goes in first so it always sits above the list.
			stackLayout.Children.Add(grid);

			var attachment_listview = new SfListView
			{
				Margin = new Thickness(0, 0, 0, 0),
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
				AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.DynamicHeight,
				HeightRequest = Device.RuntimePlatform == Device.iOS ? 42 : 46,
				StyleId = "attachmentsListView",
				Orientation = Syncfusion.ListView.XForms.Orientation.Horizontal,
				DataSource = new Syncfusion.DataSource.DataSource
				{
					SortDescriptors =
					{
						new Syncfusion.DataSource.SortDescriptor
						{
							// Newest attachments first; items lacking DateAddOffset cannot be
							// ordered by this descriptor.
							PropertyName = "DateAddOffset",
							Direction = Syncfusion.DataSource.ListSortDirection.Descending,
						},
					},
				}
			};
			// The list is hidden when there are no attachments, so the section shrinks to the
			// header alone.
			attachment_listview.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAttachments"));
			attachment_listview.SetBinding(SfListView.ItemsSourceProperty, new Binding("Attachments"));
			attachment_listview.ItemTapped += onAttachmentTapped;
			attachment_listview.ItemTemplate = new DataTemplate(LoadAttachmentItemTemplate);

			stackLayout.Children.Add(attachment_listview);

			#endregion

			return stackLayout;
		}

		#endregion
	}
}
