/*
 * Builds a case editing screen in code with two tabs: a tasks list, and a description tab whose
 * comment list carries the whole case form as its header. The constructor first builds the
 * controls, then wires tab and view model events, then hands the incoming view model to
 * ViewModel.Fill. Controls bind by property name to the view model, and the handlers turn taps
 * into ViewModel calls, mostly after a network check. The overflow toolbar button is added or
 * removed by onTabSelected, which runs on tab selection, tab collection changes and the view
 * model's NeedRefreshOverflow event.
 */
using Common.CoreStandard.Controls;
using Common.CoreStandard.Converters;
using SmartManager.Controls;
using SmartManager.Converters;
using SmartManager.Tools;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Properties;
using SmartManager.View.Base;
using SmartManager.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using AppResources = SmartManager.Properties.Resources;
using ListView = Xamarin.Forms.ListView;
using VisualElement = Xamarin.Forms.VisualElement;
using ImageButton = Xamarin.Forms.ImageButton;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.View
{
    public partial class EditCasePage : EditCasePageXaml
    {
        /// <summary>
        /// Controls created in InitializeComponent and kept as fields because the constructor and
        /// handlers use them later.
        /// </summary>
        SfTabView tabView;
        SfTabItem tasksTab;
        SfTabItem descriptionTab;
        TasksListView tasksListView;
        ListViewEx detailsListView;
        ExtendedEditorControl nameEditor;
        ExtendedEditorControl purposeEditor;
        ExtendedEditorControl commEditor;
        DateTimePickerView dateTimeFromPicker;
        DateTimePickerView dateTimeToPicker;
        StackLayout ParticipantsLayout;
        SfListView attachmentsListView;
        ExpandableEditor commentEditor;

        /// <summary>
        /// Tasks tab grid: row 0 (auto height) holds the busy indicator and row 1 holds the task
        /// list. Description tab grid: row 0 holds the comments list, row 1 a one-unit separator
        /// and row 2 the message bar. The attachment template loader receives the attachment list,
        /// header stack, comments list, grid, tab, tab view and page in parentValues.
        /// </summary>
        private void InitializeComponent()
        {
            var detailCellSelector = new DetailTemplateSelector();
            var commentCellSelector = new CommentTemplateSelector();
            var caseStatusConverter = new CaseStatusToStringConverter();
            var stringNotNullOrEmptyConverter = new StringNotNullOrEmptyToBoolConverter();
            var isAboveZeroConverter = new IsAboveZeroConverter();
            string mediumFontFamily = Device.RuntimePlatform == Device.Android ? "GoogleSans-Medium.ttf#Google Sans" : null;

            var selectionIndicatorSettings = new SelectionIndicatorSettings();
            selectionIndicatorSettings.SetDynamicResource(SelectionIndicatorSettings.ColorProperty, "MainColor");

            tabView = new SfTabView();
            tabView.SetValue(SfTabView.VisibleHeaderCountProperty, 2);
            tabView.SetValue(SfTabView.EnableSwipingProperty, false);
            tabView.SetValue(SfTabView.SelectionIndicatorSettingsProperty, selectionIndicatorSettings);

            // Tasks tab
            tasksTab = new SfTabItem();
            tasksTab.SetValue(SfTabItem.TitleProperty, AppResources.Tasks);
            tasksTab.SetDynamicResource(SfTabItem.SelectionColorProperty, "MainColor");
            tasksTab.SetValue(SfTabItem.TitleFontAttributesProperty, FontAttributes.Bold);
            tasksTab.SetValue(SfTabItem.TitleFontSizeProperty, 15d);
            tasksTab.TitleFontFamily = mediumFontFamily;

            var tasksGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Resources = new ResourceDictionary
                {
                    { "DetailCellSelector", detailCellSelector }
                }
            };
            tasksGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tasksGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            tasksGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            tasksListView = new TasksListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                ItemTemplate = detailCellSelector,
                SeparatorVisibility = SeparatorVisibility.None
            };
            Grid.SetColumn(tasksListView, 0);
            Grid.SetRow(tasksListView, 1);
            tasksListView.SetBinding(ListView.ItemsSourceProperty, "Subtasks");
            tasksListView.ItemSelected += onItemSelected;
            tasksListView.SetBinding(ListView.RefreshCommandProperty, "RefreshDetailsCommand");
            tasksListView.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);
            tasksGrid.Children.Add(tasksListView);

            var busyIndicator = new ExtendedActivityIndicator { Scale = 0.85 };
            Grid.SetColumn(busyIndicator, 0);
            Grid.SetRow(busyIndicator, 0);
            busyIndicator.SetBinding(ExtendedActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetValue(ExtendedActivityIndicator.LoadingTextProperty, AppResources.UpdatingTasks);
            tasksGrid.Children.Add(busyIndicator);

            tasksTab.SetValue(SfTabItem.ContentProperty, tasksGrid);
            tabView.Items.Add(tasksTab);

            // Description tab
            descriptionTab = new SfTabItem();
            descriptionTab.SetValue(SfTabItem.TitleProperty, AppResources.Description);
            descriptionTab.SetDynamicResource(SfTabItem.SelectionColorProperty, "MainColor");
            descriptionTab.SetValue(SfTabItem.TitleFontAttributesProperty, FontAttributes.Bold);
            descriptionTab.SetValue(SfTabItem.TitleFontSizeProperty, 15d);
            descriptionTab.TitleFontFamily = mediumFontFamily;

            var commentsGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Resources = new ResourceDictionary
                {
                    { "CommentCellSelector", commentCellSelector },
                    { "CaseStatusConverter", caseStatusConverter },
                    { "StringNotNullOrEmptyConverter", stringNotNullOrEmptyConverter },
                    { "IsAboveZero", isAboveZeroConverter }
                }
            };
            commentsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            commentsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            commentsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            commentsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            detailsListView = new ListViewEx
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemTemplate = commentCellSelector,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None
            };
            Grid.SetColumn(detailsListView, 0);
            Grid.SetRow(detailsListView, 0);
            detailsListView.SetBinding(ListView.ItemsSourceProperty, "Comments");

            var headerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10)
            };

            // Case title
            nameEditor = new ExtendedEditorControl
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Editor)),
                TextColor = Color.Black,
                Placeholder = AppResources.CaseTitleEllipsis,
                PlaceholderColor = Color.Gray,
                FontFamily = Device.RuntimePlatform == Device.Android ? "GoogleSans-Regular.ttf#Google Sans" : null
            };
            nameEditor.SetBinding(Editor.TextProperty, "Name");
            nameEditor.SetValue(ExtendedEditorControl.IsExpandableProperty, true);
            nameEditor.SetBinding(VisualElement.IsEnabledProperty, "AllowEdit");
            headerStack.Children.Add(nameEditor);

            // Dates
            var datesFlex = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                AlignItems = FlexAlignItems.Start,
                AlignContent = FlexAlignContent.Start,
                Margin = new Thickness(6, 0, 0, 0)
            };

            var dateFromView = new SMDateTimeView { Margin = new Thickness(0, 0, 15, 10) };
            dateFromView.SetValue(DateTimeView.TitleProperty, AppResources.DateFrom);
            dateFromView.SetBinding(DateTimeView.ValueProperty, "DateFrom");
            dateFromView.OnClick += onChooseDateFromClick;
            dateFromView.SetBinding(VisualElement.IsEnabledProperty, "AllowEdit");
            datesFlex.Children.Add(dateFromView);

            var dateToView = new SMDateTimeView();
            dateToView.SetValue(DateTimeView.TitleProperty, AppResources.DateTo);
            dateToView.SetBinding(DateTimeView.ValueProperty, "DateTo");
            dateToView.OnClick += onChooseDateToClick;
            dateToView.SetBinding(VisualElement.IsEnabledProperty, "AllowEdit");
            datesFlex.Children.Add(dateToView);

            headerStack.Children.Add(datesFlex);

            dateTimeFromPicker = new DateTimePickerView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            dateTimeFromPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.ColumnHeaderHeightProperty, 40d);
            dateTimeFromPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.PickerHeightProperty, 400d);
            dateTimeFromPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.PickerModeProperty, Syncfusion.SfPicker.XForms.PickerMode.Dialog);
            dateTimeFromPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.PickerWidthProperty, 300d);
            dateTimeFromPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.HeaderTextProperty, AppResources.DateFrom);
            dateTimeFromPicker.DateSelected += onDateFromSelected;
            headerStack.Children.Add(dateTimeFromPicker);

            dateTimeToPicker = new DateTimePickerView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            dateTimeToPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.ColumnHeaderHeightProperty, 40d);
            dateTimeToPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.PickerHeightProperty, 400d);
            dateTimeToPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.PickerModeProperty, Syncfusion.SfPicker.XForms.PickerMode.Dialog);
            dateTimeToPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.PickerWidthProperty, 300d);
            dateTimeToPicker.SetValue(Syncfusion.SfPicker.XForms.SfPicker.HeaderTextProperty, AppResources.DateTo);
            dateTimeToPicker.DateSelected += onDateToSelected;
            headerStack.Children.Add(dateTimeToPicker);

            // Status
            var statusControls = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };
            statusControls.SetBinding(VisualElement.IsEnabledProperty, "AllowEdit");

            var statusTitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.End,
                Text = AppResources.Status,
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            var statusTitleTap = new TapGestureRecognizer();
            statusTitleTap.Tapped += onStatusTapped;
            statusTitleLabel.GestureRecognizers.Add(statusTitleTap);
            statusControls.Children.Add(statusTitleLabel);

            var statusLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                FontFamily = mediumFontFamily,
                TextColor = Color.Black
            };
            statusLabel.SetBinding(Label.TextProperty, "Status", converter: caseStatusConverter);
            var statusTap = new TapGestureRecognizer();
            statusTap.Tapped += onStatusTapped;
            statusLabel.GestureRecognizers.Add(statusTap);
            statusControls.Children.Add(statusLabel);

            headerStack.Children.Add(statusControls);

            // Purpose
            purposeEditor = new ExtendedEditorControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Editor)),
                TextColor = Color.Black,
                Placeholder = AppResources.PurposeEllipsis,
                PlaceholderColor = Color.Gray
            };
            purposeEditor.SetBinding(Editor.TextProperty, "Purpose");
            purposeEditor.SetValue(ExtendedEditorControl.IsExpandableProperty, true);
            purposeEditor.SetBinding(VisualElement.IsEnabledProperty, "AllowEdit");
            headerStack.Children.Add(purposeEditor);

            // Note
            commEditor = new ExtendedEditorControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(Device.RuntimePlatform == Device.iOS ? NamedSize.Medium : NamedSize.Small, typeof(Editor)),
                TextColor = Color.Black,
                Placeholder = AppResources.NoteEllipsis,
                PlaceholderColor = Color.Gray
            };
            commEditor.SetBinding(Editor.TextProperty, "Comm");
            commEditor.SetValue(ExtendedEditorControl.IsExpandableProperty, true);
            commEditor.SetBinding(VisualElement.IsEnabledProperty, "AllowEdit");
            headerStack.Children.Add(commEditor);

            // Folder
            var folderControls = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };
            folderControls.SetBinding(VisualElement.IsVisibleProperty, "Folder.Name", converter: stringNotNullOrEmptyConverter);

            var folderTitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.End,
                Text = AppResources.Folder,
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            var folderTitleTap = new TapGestureRecognizer();
            folderTitleTap.Tapped += onFolderTapped;
            folderTitleLabel.GestureRecognizers.Add(folderTitleTap);
            folderControls.Children.Add(folderTitleLabel);

            var folderLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(6, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                FontFamily = mediumFontFamily,
                TextColor = Color.Black
            };
            folderLabel.SetBinding(Label.TextProperty, "Folder.Name");
            var folderTap = new TapGestureRecognizer();
            folderTap.Tapped += onFolderTapped;
            folderLabel.GestureRecognizers.Add(folderTap);
            folderControls.Children.Add(folderLabel);

            headerStack.Children.Add(folderControls);

            // Participants
            ParticipantsLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };

            var participantsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(6, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.End,
                Text = AppResources.Participants,
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            participantsLabel.SetBinding(VisualElement.IsVisibleProperty, "Participants.Count", converter: isAboveZeroConverter);
            var participantsTap = new TapGestureRecognizer();
            participantsTap.Tapped += onParticipantsTapped;
            participantsLabel.GestureRecognizers.Add(participantsTap);
            ParticipantsLayout.Children.Add(participantsLabel);

            var participantsChipGroup = new SfChipGroup();
            participantsChipGroup.SetValue(SfChipGroup.TypeProperty, SfChipsType.Action);
            participantsChipGroup.ChipClicked += onParticipantsTapped;
            participantsChipGroup.SetBinding(SfChipGroup.ItemsSourceProperty, "Participants");
            participantsChipGroup.SetValue(SfChipGroup.ChipPaddingProperty, new Thickness(6, 6, 0, 0));
            participantsChipGroup.SetValue(SfChipGroup.ChipBackgroundColorProperty, Color.Transparent);
            participantsChipGroup.SetDynamicResource(SfChipGroup.ChipTextColorProperty, "CoExecutorColor");
            participantsChipGroup.SetValue(SfChipGroup.ChipBorderWidthProperty, 1d);
            participantsChipGroup.SetDynamicResource(SfChipGroup.ChipBorderColorProperty, "CoExecutorColor");
            participantsChipGroup.SetValue(SfChipGroup.DisplayMemberPathProperty, "ShortName");
            participantsChipGroup.SetBinding(VisualElement.IsVisibleProperty, "Participants.Count", converter: isAboveZeroConverter);
            double chipHeight = Device.RuntimePlatform == Device.iOS ? 32d : Device.RuntimePlatform == Device.Android ? 38d : 0d;
            participantsChipGroup.SetValue(SfChipGroup.ItemHeightProperty, chipHeight);

            var chipLayout = new FlexLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                AlignContent = FlexAlignContent.Start,
                AlignItems = FlexAlignItems.Start
            };
            participantsChipGroup.SetValue(SfChipGroup.ChipLayoutProperty, chipLayout);
            ParticipantsLayout.Children.Add(participantsChipGroup);

            headerStack.Children.Add(ParticipantsLayout);

            // Attachments
            attachmentsListView = new SfListView
            {
                Margin = new Thickness(0),
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 42d : 46d
            };
            attachmentsListView.SetBinding(VisualElement.IsVisibleProperty, "HasAttachments");
            attachmentsListView.SetValue(SfListView.SelectionModeProperty, Syncfusion.ListView.XForms.SelectionMode.Multiple);
            attachmentsListView.SetBinding(SfListView.ItemsSourceProperty, "Attachments");
            attachmentsListView.SetValue(SfListView.ItemSizeProperty, 172d);
            attachmentsListView.SetValue(SfListView.AutoFitModeProperty, AutoFitMode.DynamicHeight);
            attachmentsListView.SetValue(SfListView.OrientationProperty, Syncfusion.ListView.XForms.Orientation.Horizontal);
            attachmentsListView.ItemTapped += onAttachmentTapped;

            var attachmentTemplateLoader = new AttachmentItemTemplate { root = this };
            var attachmentTemplate = new DataTemplate(attachmentTemplateLoader.LoadDataTemplate);
            attachmentTemplateLoader.parentValues = new object[]
            {
                attachmentTemplate,
                attachmentsListView,
                headerStack,
                detailsListView,
                commentsGrid,
                descriptionTab,
                tabView,
                this
            };
            attachmentsListView.SetValue(SfListView.ItemTemplateProperty, attachmentTemplate);
            headerStack.Children.Add(attachmentsListView);

            detailsListView.Header = headerStack;
            commentsGrid.Children.Add(detailsListView);

            var separator = new Separator { HorizontalOptions = LayoutOptions.CenterAndExpand };
            Grid.SetColumn(separator, 0);
            Grid.SetRow(separator, 1);
            separator.SetValue(Separator.StrokeTypeProperty, StrokeType.SolidColor);
            separator.SetValue(Separator.ThicknessProperty, 1d);
            separator.SetValue(Separator.ColorProperty, new Color(0.9137254953384399, 0.9137254953384399, 0.9137254953384399, 1));
            commentsGrid.Children.Add(separator);

            // Message input bar
            var entryWrapper = new Grid
            {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(entryWrapper, 0);
            Grid.SetRow(entryWrapper, 2);
            entryWrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            entryWrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            entryWrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            entryWrapper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            entryWrapper.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var addImageButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(5),
                HeightRequest = 32,
                WidthRequest = 32,
                Source = "picture.png",
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(addImageButton, 0);
            Grid.SetColumn(addImageButton, 0);
            addImageButton.Clicked += onAddImageClicked;
            entryWrapper.Children.Add(addImageButton);

            var attachmentButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(5),
                HeightRequest = 32,
                WidthRequest = 32,
                Source = "attachement.png",
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(attachmentButton, 0);
            Grid.SetColumn(attachmentButton, 1);
            attachmentButton.Clicked += onAddContentClicked;
            entryWrapper.Children.Add(attachmentButton);

            commentEditor = new ExpandableEditor
            {
                Keyboard = Keyboard.Chat,
                Placeholder = AppResources.Message,
                PlaceholderColor = Color.LightGray
            };
            Grid.SetRow(commentEditor, 0);
            Grid.SetColumn(commentEditor, 2);
            commentEditor.SetValue(ExpandableEditor.MaxLinesProperty, 3);
            commentEditor.SetBinding(Editor.TextProperty, "MessageText");
            entryWrapper.Children.Add(commentEditor);

            var sendButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 32,
                WidthRequest = 32,
                Source = "sm_send.png",
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(sendButton, 0);
            Grid.SetColumn(sendButton, 3);
            sendButton.Clicked += onAddCommentTapped;
            entryWrapper.Children.Add(sendButton);

            commentsGrid.Children.Add(entryWrapper);

            descriptionTab.SetValue(SfTabItem.ContentProperty, commentsGrid);
            tabView.Items.Add(descriptionTab);

            Content = tabView;
        }

		/// <summary>
		/// _addTaskBtn stays in the toolbar. _overflowBtn is created here but only added or removed
		/// by onTabSelected.
		/// </summary>
		ToolbarItem _addTaskBtn;
		ToolbarItem _overflowBtn;

		public EditCasePage(CaseViewModel vm)
		{
			// Must run first: tabView, detailsListView and the pickers are null until it has built
			// them.
			InitializeComponent();

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(On<Xamarin.Forms.PlatformConfiguration.iOS>(), LargeTitleDisplayMode.Never);
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			Title = AppResources.Case;

			tabView.SelectionChanged += tabView_SelectionChanged;
			// Fires onTabSelected for the current tab when tabs are added, which also sets the
			// first overflow state.
			tabView.Items.CollectionChanged += tabView_ItemsChanged;

			_addTaskBtn = new ToolbarItem() { Text = AppResources.NewTask, Icon = "sm_plus_toolbar.png" };
			if (Device.RuntimePlatform == Device.iOS)
			{
				_addTaskBtn.Priority = -1;
			}

			_addTaskBtn.Clicked += onAddTaskTapped;

			ToolbarItems.Add(_addTaskBtn);

			_overflowBtn = new ToolbarItem() { Text = AppResources.More, Icon = "sm_more.png" };
			if (Device.RuntimePlatform == Device.iOS)
			{
				_overflowBtn.Priority = -1;
			}
			_overflowBtn.Clicked += onMoreTapped;
			// Scrolls the comments list to its last item after a comment is added. LastOrDefault
			// yields null when Comments is empty.
			ViewModel.CommentAdded += (sender, args) =>
			{
				detailsListView.ScrollTo(ViewModel.Comments.LastOrDefault(), ScrollToPosition.End, true);
			};

			ViewModel.NeedRefreshOverflow += onNeedRefreshOverflow;

			// A new case opens on the description tab (index 1). IsNew is cleared on vm before
			// Fill, so Fill sees false.
			if (vm.IsNew)
			{
				tabView.SelectedIndex = 1;
				vm.IsNew = false;
			}

			this.ViewModel.Fill(vm);
		}

		void onNeedRefreshOverflow(object sender, EventArgs e)
		{
			// Reads the item at SelectedIndex, so a tab must be selected when the view model
			// raises this event.
			var item = tabView.Items[tabView.SelectedIndex];

			onTabSelected(item.Title);
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			// Loads fresh case details each time the page is loaded. The call is async void, so it
			// is not awaited here.
			RefreshCaseDetails();
		}

		public async void RefreshCaseDetails()
		{
			await ViewModel.RefreshCaseDetails();
		}

		void onChooseDateFromClick(object sender, EventArgs e)
		{
			onChooseDate(ViewModel.DateFrom, dateTimeFromPicker);
		}

		void onChooseDateToClick(object sender, EventArgs e)
		{
			onChooseDate(ViewModel.DateTo, dateTimeToPicker);
		}

		/// <summary>
		/// Toggles the dialog picker. Opening it seeds the picker with the bound date, or with the
		/// current time plus one day when the date is DateTime.MinValue (unset).
		/// </summary>
		void onChooseDate(DateTime date, DateTimePickerView dateTimePicker)
		{
			if (!dateTimePicker.IsOpen)
			{
				var defaultDate = (date == DateTime.MinValue) ? DateTime.Now.AddDays(1) : date;
				dateTimePicker.Date = defaultDate;
				dateTimePicker.IsOpen = true;
			}
			else
			{
				dateTimePicker.IsOpen = false;
			}
		}

		/// <summary>
		/// Only the view model is written here; the date views pick up the change through their
		/// DateFrom and DateTo bindings.
		/// </summary>
		void onDateFromSelected(object sender, DateSelectedEventArgs e)
		{
			ViewModel.DateFrom = e.Date;
		}

		void onDateToSelected(object sender, DateSelectedEventArgs e)
		{
			ViewModel.DateTo = e.Date;
		}

		/// <summary>
		/// Opens the editor page for the tapped subtask. A null selection returns early, which also
		/// covers the reset to null further down.
		/// </summary>
		void onItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var viewModel = e.SelectedItem as SubtaskViewModel;

			if (viewModel == null)
				return;

			var documentInfo = new DocumentViewModel(viewModel.AllInfo);

			// A negative Id shows the "task in process of adding" toast instead of opening an
			// editor.
			if (documentInfo.Id < 0)
			{
				ApplicationBase.Current.ShowToast(AppResources.TaskInProcessOfAdding);
				return;
			}

			EditTaskPageBase page;

			// Uses the task editor when the document is not generated and has no Arso, or when
			// Status is "?". Among those, ExternalSource matching "C" under CompareEx selects
			// ForceBPMTaskEditPage. Every other case uses the document attachment page.
			if ((!documentInfo.IsGenerate && string.IsNullOrEmpty(documentInfo.Arso)) || documentInfo.Status == "?")
			{
				if (!string.IsNullOrEmpty(documentInfo.ExternalSource) && Common.CoreStandard.Tools.Text.CompareEx(documentInfo.ExternalSource, "C"))
				{
					page = new ForceBPMTaskEditPage(documentInfo, false);
				}
				else
				{
					page = new EditTaskPage(documentInfo, false);
				}
			}
			else
			{
				page = new EditDocumentTaskAttachmentPage(documentInfo, false);
			}

			// Each callback updates the case view model, waits 200 ms, then asks the list to
			// redraw through UpdateView if it is set.
			page.ViewModel.TaskChanged += async (obj, args) =>
			{
				ViewModel.UpdateTask((EditTaskViewModel)obj);
				await System.Threading.Tasks.Task.Delay(200);
				tasksListView.UpdateView?.Invoke();
			};

			page.ViewModel.TaskDeleted += async (o, args) =>
			{
				ViewModel.DeleteTask(args.Data);
				await System.Threading.Tasks.Task.Delay(200);
				tasksListView.UpdateView?.Invoke();
			};

			page.TaskExecuted += async (obj, args) =>
			{
				ViewModel.UpdateTask((EditTaskViewModel)obj);
				await System.Threading.Tasks.Task.Delay(200);
				tasksListView.UpdateView?.Invoke();
			};

			// Not awaited, so the deselect and unread handling below run while the page is being
			// pushed.
			Navigation.PushAsync(page);

			// Clearing the selection lets the same row be tapped again.
			tasksListView.SelectedItem = null;
			// Marks a task read: lowers the global unread count, updates the badge, tells folder
			// counts to refresh, and sets IsRead = 1 in a Realm write on every TaskInfo with this
			// Id.
			if (documentInfo.IsNotRead)
			{
				documentInfo.IsNotRead = false;

				--DocumentFilter.GetInstance().AllUnreadedCount;

				DependencyService.Get<Common.CoreStandard.Interfaces.IBadgeProvider>()?.UpdateCount(DocumentFilter.GetInstance().AllUnreadedCount);

				MessagingCenter.Send(ApplicationBase.Current, "UpdateAllFolderCountAction");

				var _realm = RealmHelper.GetInstance();

				_realm.Write(() =>
				{
					var tasksInfo = _realm.All<TaskInfo>().Where(t => t.Id == documentInfo.Id);
					foreach (var task in tasksInfo)
					{
						task.IsRead = 1;
					}
				});
			}
		}
		/// <summary>
		/// Needs a network connection. The case is looked up in Realm by Id, so vm.Case is null if
		/// it is not stored there. When a task is added, it goes into the case and the tasks tab
		/// (index 0) is shown.
		/// </summary>
		async void onAddTaskTapped(object sender, EventArgs e)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToAddTask + " " + AppResources.YouNeedNetworkConnectionLower, AppResources.Ok);
				return;
			}

			var vm = new AddTaskViewModel();
			vm.Case = RealmHelper.GetInstance().All<Case>().Where(c => c.Id == ViewModel.Id).FirstOrDefault();
			vm.ForCase = true;

			var page = new AddTaskPage(vm);
			page.AddCancelButton();
			page.TaskAdded += (o, args) =>
			{
				ViewModel.AddTask(args.ViewModel);
				tabView.SelectedIndex = 0;	
			};

			await Navigation.PushModalAsync(page.WithinNavigationPage(true));
		}

		void tabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
		{
			onTabSelected(e.Name);
		}

		void tabView_ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var item = tabView.Items[tabView.SelectedIndex];

			onTabSelected(item.Title);
		}

		void onTabSelected(string name)
		{
			// The tab is identified by its title string. On the description tab the overflow
			// button appears while a folder name or participants are missing, since onMoreTapped
			// then has actions to offer. It is removed once both are set, and removed on any other
			// tab.
			if (name == AppResources.Description)
			{
				if (!ToolbarItems.Contains(_overflowBtn))
				{
					if (ViewModel.Participants.Count == 0 || string.IsNullOrEmpty(ViewModel.Folder.Name))
					{
						ToolbarItems.Add(_overflowBtn);

						return;
					}
				}
				else
				{
					if (ViewModel.Participants.Count > 0 && !string.IsNullOrEmpty(ViewModel.Folder.Name))
					{
						ToolbarItems.Remove(_overflowBtn);
						return;
					}
				}
			}
			else
			{
				if (ToolbarItems.Contains(_overflowBtn))
				{
					ToolbarItems.Remove(_overflowBtn);
				}
			}
		}

		/// <summary>
		/// Offers four media sources. Photos are taken or picked at Large size and quality 90.
		/// Cancel or any other answer leaves mediaFile null, which attachMediaFile ignores.
		/// </summary>
		async void onAddImageClicked(object sender, EventArgs e)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToAddAttachmentYouNeedNetworkConn, AppResources.Ok);
				return;
			}

			var Photo = AppResources.TakePhoto;
			var Gallery = AppResources.PickPhoto;
			var TakeVideo = AppResources.TakeVideo;
			var SelectVideo = AppResources.PickVideo;

			var description = await DisplayActionSheet(AppResources.AttachMediaFile, AppResources.Cancel, null, Photo, TakeVideo, Gallery, SelectVideo);

			PhotoSize photoSize = PhotoSize.Large;
			int compressionQuality = 90;
			MediaFile mediaFile = null;

			if (description == Gallery)
			{
				mediaFile = await CameraService.PickPhotoAsync(new PickMediaOptions { PhotoSize = photoSize, CompressionQuality = compressionQuality });
			}
			else if (description == Photo)
			{
				mediaFile = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions
				{
					AllowCropping = true,
					DefaultCamera = CameraDevice.Rear,
					PhotoSize = photoSize,
					CompressionQuality = compressionQuality
				});
			}
			else if (description == SelectVideo)
			{
				mediaFile = await CameraService.PickVideoAsync();
			}
			else if (description == TakeVideo)
			{
				mediaFile = await CameraService.TakeVideoAsync(new StoreVideoOptions());
			}

			attachMediaFile(mediaFile);
		}

		/// <summary>
		/// Ignores a null media file or an empty path, which covers a cancelled capture or pick.
		/// </summary>
		void attachMediaFile(MediaFile mediaFile)
		{
			if (string.IsNullOrEmpty(mediaFile?.Path))
				return;

			ViewModel.AddAttachment(mediaFile.Path);
		}

		public async void onAddContentClicked(object sender, EventArgs e)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToAddAttachmentYouNeedNetworkConn, AppResources.Ok);
				return;
			}

			// Stops silently when storage permission is not granted.
			var permStatus = await PermissionsHelper.CheckAndSetPermission(Permission.Storage);

			if (!permStatus)
				return;

			var selectedFile = await CrossFilePicker.Current.PickFile();

			// A null result or an empty FileName is treated as a cancelled pick.
			if (string.IsNullOrEmpty(selectedFile?.FileName))
				return;

			ViewModel.AddAttachment(selectedFile);
		}

		#region MyRegion

		/// <summary>
		/// Requires an authenticated user and a network connection. Review awaits OpenAttachment
		/// before any viewer is chosen. The viewer is picked by extension, ignoring case: JPG, JPEG
		/// and PNG use the image viewer, PDF uses the PDF viewer, and anything else is passed to
		/// OpenFile as JSON with FILEPATH and FILENAME keys.
		/// </summary>
		async void onAttachmentTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			if(!Settings.IsAutenticated)
			{
				return;
			}

			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToOpenAttachmentYouNeedNetworkConn, AppResources.Ok);
				return;
			}

			if (e.ItemData == null)
			{
				return;
			}

			var attachment = (AttachmentViewModel)e.ItemData;

			var Overlook = AppResources.Review;
			var Delete = AppResources.Delete;

			string action = await DisplayActionSheet(AppResources.AttachMediaFile, AppResources.Cancel, null, Overlook, Delete);
			
			if (action == Overlook)
			{
				await ViewModel.OpenAttachment(attachment);

				switch (attachment.FileExt.ToUpper())
				{
					case "JPG":
					case "JPEG":
					case "PNG":
						var registerImageView = new ImageViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);
						await Navigation.PushModalAsync(registerImageView.WithinNavigationPage(false));

						break;

					case "PDF":
						var registerPdfView = new PdfViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);
						await Navigation.PushModalAsync(registerPdfView.WithinNavigationPage(false));
						break;

					default:

						var dicFile = new Dictionary<string, string>();
						dicFile.Add("FILEPATH", attachment.LocalFilePath);
						dicFile.Add("FILENAME", attachment.FileName);
						CrossFilePicker.Current.OpenFile(JsonConvert.SerializeObject(dicFile));

						break;
				}


			}
			else if (action == Delete)
			{
				ViewModel.RemoveAttachment(attachment);
			}
		}

		/// <summary>
		/// Sends the MessageText bound to the editor as a comment, but only with a network
		/// connection.
		/// </summary>
		async void onAddCommentTapped(object sender, EventArgs e)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToAddCommentYouNeedNetworkConnect, AppResources.Ok);
				return;
			}

			ViewModel.AddComment();
		}

		/// <summary>
		/// Maps "in work" to an empty string and "done" to "+". Cancel leaves status null, so
		/// nothing changes; the empty string still counts as a real choice.
		/// </summary>
		async void onStatusTapped(object sender, EventArgs e)
		{
			string inWork = AppResources.InWork;
			string done = AppResources.DoneCase;

			string status = null;

			string description = await DisplayActionSheet(AppResources.Status, AppResources.Cancel, null, inWork, done);

			if (description == inWork)
			{
				status = string.Empty;
			}
			else if (description == done)
			{
				status = "+";
			}

			if (status == null)
				return;

			ViewModel.ChangeStatus(status);
		}

		void onFolderTapped(object sender, EventArgs e)
		{
			chooseFolder();
		}

		/// <summary>
		/// Opens the folder chooser at the current folder. A null selection leaves the folder
		/// unchanged.
		/// </summary>
		async void chooseFolder()
		{
			var page = new ChooseCaseFolderPage(ViewModel.Folder);

			page.OnFolderChoosed += (o, args) =>
			{
				if (args.SelectedFolder != null)
					ViewModel.ChangeFolder(args.SelectedFolder);
			};

			await Navigation.PushAsync(page);
		}

		void onParticipantsTapped(object sender, EventArgs e)
		{
			chooseParticipants();
		}

		/// <summary>
		/// Opens the user chooser with all users and the current participants. Its result replaces
		/// the participants through ChangeParticipants.
		/// </summary>
		async void chooseParticipants()
		{
			var page = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.Participants, AppResources.SpecifyParticipants, AppResources.ParticipantEllipsis);

			page.OnUsersChoosed += onParticipantsChoosed;

			await Navigation.PushAsync(page);
		}

		void onParticipantsChoosed(object sender, UsersChooseEventArgs e)
		{
			ViewModel.ChangeParticipants(e.SelectedItems);
		}

		/// <summary>
		/// Lists only the missing items: folder when Folder.Name is empty, participants when there
		/// are none. The answer is matched back to those same resource strings.
		/// </summary>
		async void onMoreTapped(object sender, EventArgs e)
		{
			var actions = new List<string>();

			if (string.IsNullOrEmpty(ViewModel.Folder.Name))
			{
				actions.Add(AppResources.SpecifyFolder);
			}
			if (ViewModel.Participants.Count == 0)
			{
				actions.Add(AppResources.AddParticipants);
			}

			var description = await DisplayActionSheet(AppResources.AdditionalActions, AppResources.Cancel, null, actions.ToArray());

			if (description == AppResources.SpecifyFolder)
			{
				chooseFolder();
			}
			else if (description == AppResources.AddParticipants)
			{
				chooseParticipants();
			}
		}
		#endregion
    }
}
