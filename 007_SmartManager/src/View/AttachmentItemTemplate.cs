using Common.CoreStandard.Controls;
using Common.CoreStandard.Converters;
using SmartManager.ViewModel;
using Xamarin.Forms;

namespace SmartManager.View
{
    /// <summary>
    /// Tile of one AttachmentViewModel in a horizontal attachment list; each call of LoadDataTemplate
    /// creates a fresh view tree, so no view is shared between items.
    /// </summary>
    public class AttachmentItemTemplate
    {
        public Page root;
        public object[] parentValues;

        public object LoadDataTemplate()
        {
            bool isIos = Device.RuntimePlatform == Device.iOS;

            StackLayout mainStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Fill };
            mainStackLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(AttachmentViewModel.BackgroundColor)));
            // A tile whose DocImageName is null or empty is hidden, so attachments without an
            // icon take no visible place in the list.
            mainStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(AttachmentViewModel.DocImageName), converter: new GenericConverter(Converter.StringNotNullOrEmpty), converterParameter: null));
            mainStackLayout.Padding = new Thickness(3, 6);
            mainStackLayout.Spacing = 0;
            mainStackLayout.Orientation = StackOrientation.Vertical;

            RelativeLayout filePathRelativeLayout = new RelativeLayout();

            IconView fileImage = new IconView
            {
                WidthRequest = 36,
                HeightRequest = 36,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            fileImage.SetBinding(IconView.SourceProperty, new Binding(nameof(AttachmentViewModel.DocImageName)));
            fileImage.SetDynamicResource(IconView.ForegroundProperty, "MainColor");

            IconView additionalImage = new IconView
            {
                WidthRequest = 16,
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            additionalImage.SetBinding(IconView.SourceProperty, new Binding(nameof(AttachmentViewModel.AdditionalImageName)));
            additionalImage.SetDynamicResource(IconView.ForegroundProperty, "MainColor");

            // iOS gets a 30-unit spinner and other platforms a 20-unit one; the offsets below
            // depend on these sizes.
            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                HeightRequest = isIos ? 30 : 20,
                WidthRequest = isIos ? 30 : 20
            };
            loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "MainColor");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(AttachmentViewModel.IsLoading));
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(AttachmentViewModel.IsLoading));
            // Each offset centres the spinner over the 36-unit icon: x is minus half the spinner
            // width, y is (36 - spinner size) / 2.
            double indicatorOffsetX = isIos ? -15 : -10;
            double indicatorOffsetY = isIos ? 3 : 8;

            // Centres the 36-wide icon horizontally: in a 100-wide parent X is 50 - 18 = 32.
            // The 36 here must match WidthRequest above.
            filePathRelativeLayout.Children.Add(fileImage,
                Constraint.RelativeToParent(p => (p.Width / 2) - (36 / 2)),
                Constraint.RelativeToParent(p => 0));
            // Added after fileImage so it is drawn on top of the file icon where the two
            // overlap: on the left edge, 5 below the parent's Y.
            filePathRelativeLayout.Children.Add(additionalImage,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Y + 5));
            filePathRelativeLayout.Children.Add(loadingIndicator,
                Constraint.RelativeToParent(p => p.Width * 0.5 + indicatorOffsetX),
                Constraint.RelativeToParent(p => indicatorOffsetY));
            mainStackLayout.Children.Add(filePathRelativeLayout);

            TwoLineLabel TwoLineLabelFileName = new TwoLineLabel();
            TwoLineLabelFileName.SetBinding(Label.TextProperty, new Binding(nameof(AttachmentViewModel.FileName)));
            TwoLineLabelFileName.FontSize = 10;
            TwoLineLabelFileName.SetBinding(Label.FontAttributesProperty, new Binding(nameof(AttachmentViewModel.TextAttribute)));
            TwoLineLabelFileName.VerticalOptions = LayoutOptions.FillAndExpand;
            TwoLineLabelFileName.HorizontalOptions = LayoutOptions.Fill;
            TwoLineLabelFileName.HorizontalTextAlignment = TextAlignment.Center;
            mainStackLayout.Children.Add(TwoLineLabelFileName);

            return mainStackLayout;
        }
    }
}
