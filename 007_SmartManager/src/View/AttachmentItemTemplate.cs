/*
 * Builds in code the view of one attachment tile: a vertical stack holding a relative layout, with
 * a two-line file name below it. The layout contains the file icon, a small status icon and a
 * loading indicator. Every part binds to the attachment view model by property name, so the tile
 * shows only when DocImageName is non-empty, and its colours follow the MainColor resource. The
 * tile gets its own tap handler only when root is the document attachment page.
 */
using Common.CoreStandard.Controls;
using Common.CoreStandard.Converters;
using Xamarin.Forms;
using static Xamarin.Forms.VisualElement;
using DocumentTaskAttachmentDto = SmartManager.ViewModel.AttachmentViewModel;

namespace SmartManager.View
{
    /// <summary>
    /// Tile of one AttachmentViewModel in a horizontal attachment list (EditDocumentTaskAttachmentPage.4 and .6 joined).
    /// </summary>
    public class AttachmentItemTemplate
    {
        /// <summary>
        /// The page the tiles belong to; only its type is checked here, to decide whether the tiles
        /// handle taps themselves.
        /// </summary>
        public Page root;
        public object[] parentValues;

        public object LoadDataTemplate()
        {
            bool isIos = Device.RuntimePlatform == Device.iOS;

            StackLayout mainStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Fill };
            mainStackLayout.SetBinding(BackgroundColorProperty, new Binding(nameof(DocumentTaskAttachmentDto.BackgroundColor)));
            // An attachment without an icon name gets a hidden tile rather than an empty one.
            mainStackLayout.SetBinding(IsVisibleProperty, new Binding(nameof(DocumentTaskAttachmentDto.DocImageName), converter: new GenericConverter(Converter.StringNotNullOrEmpty), converterParameter:null));
            mainStackLayout.Padding = new Thickness(3, 6);
            mainStackLayout.Spacing = 0;
            mainStackLayout.Orientation = StackOrientation.Vertical;

            // The tiles of the document page take its taps (the other pages open a tile by their list's tap).
            if (this.root is EditDocumentTaskAttachmentPage root)
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += root.onRelatedDocumentClicked;
                mainStackLayout.GestureRecognizers.Add(tapGestureRecognizer);
            }

            RelativeLayout filePathRelativeLayout = new RelativeLayout();

            IconView fileImage = new IconView
            {
                WidthRequest = 36,
                HeightRequest = 36,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            fileImage.SetBinding(IconView.SourceProperty, new Binding(nameof(DocumentTaskAttachmentDto.DocImageName)));
            // Set as a dynamic resource, so the icon recolours when the MainColor resource is
            // replaced, without rebuilding the tile.
            fileImage.SetDynamicResource(IconView.ForegroundProperty, nameof(Properties.AppSettings.MainColor));

            IconView additionalImage = new IconView
            {
                WidthRequest = 16,
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            // This binding and the IsLoading ones below use literal names, so a rename on the view
            // model is not caught at compile time.
            additionalImage.SetBinding(IconView.SourceProperty, new Binding("AdditionalImageName"));
            additionalImage.SetDynamicResource(IconView.ForegroundProperty, nameof(Properties.AppSettings.MainColor));

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                HeightRequest = isIos ? 30 : 20,
                WidthRequest = isIos ? 30 : 20
            };
            loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "MainColor");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            // Each X offset is minus half the indicator's width, so Width/2 plus the offset
            // centres it. For example, on iOS a 30-wide indicator in an 80-wide layout starts at
            // 40 - 15 = 25 and spans 25 to 55.
            double indicatorOffsetX = isIos ? -15 : -10;
            double indicatorOffsetY = isIos ? 3 : 8;

            // 36 / 2 is the integer 18, so the 36-wide icon starts at Width/2 - 18 and is centred;
            // for a width of 80 it spans 22 to 58.
            filePathRelativeLayout.Children.Add(fileImage,
                Constraint.RelativeToParent(p => (p.Width / 2) - (36 / 2)),
                Constraint.RelativeToParent(p => 0));
            // Added after fileImage so it is drawn on top of the file icon where the two
            // overlap.
            // The status icon sits on the left edge, 5 below the parent's Y, so it overlaps
            // the corner of the file icon.
            filePathRelativeLayout.Children.Add(additionalImage,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Y + 5));
            // Added last, so the indicator is drawn above both icons while the attachment loads.
            filePathRelativeLayout.Children.Add(loadingIndicator,
                Constraint.RelativeToParent(parent => parent.Width * 0.5 + indicatorOffsetX),
                Constraint.RelativeToParent(parent => indicatorOffsetY));
            mainStackLayout.Children.Add(filePathRelativeLayout);

            TwoLineLabel TwoLineLabelFileName = new TwoLineLabel();
            TwoLineLabelFileName.SetBinding(Label.TextProperty, new Binding(nameof(DocumentTaskAttachmentDto.FileName)));
            TwoLineLabelFileName.FontSize = 10;
            // Font attributes come from the view model's TextAttribute, so each tile can style its
            // name on its own.
            TwoLineLabelFileName.SetBinding(Label.FontAttributesProperty, new Binding(nameof(DocumentTaskAttachmentDto.TextAttribute)));
            TwoLineLabelFileName.VerticalOptions = LayoutOptions.FillAndExpand;
            TwoLineLabelFileName.HorizontalOptions = LayoutOptions.Fill;
            TwoLineLabelFileName.HorizontalTextAlignment = TextAlignment.Center;
            mainStackLayout.Children.Add(TwoLineLabelFileName);

            return mainStackLayout;
        }
    }
}
