using Common.CoreStandard.Controls;
using Common.CoreStandard.Converters;
using SmartManager.Controls;
using SmartManager.Converters;
using SmartManager.Tools;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using AppResources = SmartManager.Properties.Resources;

namespace SmartManager.View
{
    public partial class EditCasePage : EditCasePageXaml
    {
        /// <summary>
        /// Builds the two-tab layout in code; the comments tab puts all case fields in the comment
        /// list's header so they scroll with it.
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
    }
}
