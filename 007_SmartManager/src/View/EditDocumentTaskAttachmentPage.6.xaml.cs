using Common;
using Common.CoreStandard.Collections;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Service;
using Common.CoreStandard.Tools;
using Newtonsoft.Json.Linq;
using Plugin.CustomFilePicker;
using Plugin.CustomFilePicker.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using SignalRStandard;
using SmartManager.DependencyInjection;
using SmartManager.Dialogs;
using SmartManager.Localize;
using SmartManager.Logging;
using SmartManager.Models;
using SmartManager.Services;
using SmartManager.Services.API;
using SmartManager.Tools;
using SmartManager.XFTemplate;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocumentTaskAttachmentPage : EditDocumentTaskAttachmentPageXaml
    {
        public EditDocumentTaskAttachmentPage(bool isDocument)
        {
            InitializeComponent();
            IsDocument = isDocument;
        }

        private static DataTemplate CreateAttachmentItemTemplate()
        {
            // The factory runs once per realized cell, so every row gets its own views and
            // bindings; the binding paths must match property names on the item model.
            return new DataTemplate(() =>
            {
                bool isIos = Device.RuntimePlatform == Device.iOS;

                var itemLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(3, 6),
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical
                };
                itemLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                var iconLayout = new RelativeLayout();

                var documentIcon = new IconView
                {
                    HeightRequest = 36,
                    WidthRequest = 36,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Center
                };
                documentIcon.SetBinding(IconView.SourceProperty, "DocImageName");
                documentIcon.SetDynamicResource(IconView.ForegroundProperty, "MainColor");
                // The x of 36 * 0.5 = 18 matches the icon's 36-unit width, which keeps the icon
                // centred; change both together.
                iconLayout.Children.Add(documentIcon,
                    Constraint.RelativeToParent(parent => parent.Width * 0.5 - 18),
                    Constraint.RelativeToParent(parent => 0));

                // Sits at the left edge, over the document icon's row, as a small status badge.
                var additionalIcon = new IconView
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Center
                };
                additionalIcon.SetBinding(IconView.SourceProperty, "AdditionalImageName");
                additionalIcon.SetDynamicResource(IconView.ForegroundProperty, "MainColor");
                iconLayout.Children.Add(additionalIcon,
                    Constraint.RelativeToParent(parent => 0),
                    Constraint.RelativeToParent(parent => parent.Y + 5));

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
                // The same IsLoading value drives visibility and animation, so a hidden spinner
                // never keeps running.
                loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
                loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
                // Each x offset is minus half the spinner width (30 gives -15, 20 gives -10), so
                // the spinner is centred on the same axis as the document icon.
                double indicatorOffsetX = isIos ? -15 : -10;
                // Each y offset is (36 - spinner size) / 2: (36 - 30) / 2 = 3 and (36 - 20) / 2 =
                // 8, which centres the spinner vertically over the 36-unit icon.
                double indicatorOffsetY = isIos ? 3 : 8;
                iconLayout.Children.Add(loadingIndicator,
                    Constraint.RelativeToParent(parent => parent.Width * 0.5 + indicatorOffsetX),
                    Constraint.RelativeToParent(parent => indicatorOffsetY));

                itemLayout.Children.Add(iconLayout);

                var fileNameLabel = new TwoLineLabel
                {
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                fileNameLabel.SetBinding(Label.TextProperty, "FileName");
                // TextAttribute comes from the item, so each row can set its own font style, such
                // as bold.
                fileNameLabel.SetBinding(Label.FontAttributesProperty, "TextAttribute");
                itemLayout.Children.Add(fileNameLabel);

                return new ViewCell { View = itemLayout };
            });
        }
    }
}
