using Common.CoreStandard.Controls;
using Common.CoreStandard.Converters;
using MimeTypes;
using Newtonsoft.Json;
using Plugin.CustomFilePicker;
using Plugin.CustomFilePicker.Abstractions;
using Plugin.Media;
using SmartManager.Dtos;
using SmartManager.Tools;
using Syncfusion.SfListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocumentTaskAttachmentPage : EditDocumentTaskAttachmentPageXaml
    {

        /// <summary>
        /// Builds the tile template for one DocumentTaskAttachmentDto; each call of the factory
        /// creates a fresh view tree, so no view is shared between items.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout mainStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Fill };
                mainStackLayout.SetBinding(BackgroundColorProperty, new Binding(nameof(DocumentTaskAttachmentDto.BackgroundColor)));
                // A tile whose DocImageName is null or empty is hidden, so attachments without an
                // icon take no visible place in the list.
                mainStackLayout.SetBinding(IsVisibleProperty, new Binding(nameof(DocumentTaskAttachmentDto.DocImageName), converter: new GenericConverter(Converter.StringNotNullOrEmpty), converterParameter:null));
                mainStackLayout.Padding = new Thickness(3, 6);
                mainStackLayout.Spacing = 0;
                mainStackLayout.Orientation = StackOrientation.Vertical;

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // Every tile routes its tap to the same handler on root; the handler must tell
                // items apart from the tapped view's binding context.
                tapGestureRecognizer.Tapped += root.onRelatedDocumentClicked;
                mainStackLayout.GestureRecognizers.Add(tapGestureRecognizer);

                RelativeLayout filePathRelativeLayout = new RelativeLayout();

                IconView fileImage = new IconView
                {
                    WidthRequest = 36,
                    HeightRequest = 36,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Center
                };
                fileImage.SetBinding(IconView.SourceProperty, new Binding(nameof(DocumentTaskAttachmentDto.DocImageName)));
                fileImage.SetDynamicResource(IconView.ForegroundProperty, nameof(Properties.AppSettings.MainColor));
                // Centres the 36-wide icon horizontally: in a 100-wide parent X is 50 - 18 = 32.
                // The 36 here must match WidthRequest above.
                fileImage.SetValue(RelativeLayout.XConstraintProperty, Constraint.RelativeToParent(p => (p.Width / 2) - (36 / 2)));
                fileImage.SetValue(RelativeLayout.YConstraintProperty, Constraint.RelativeToParent(p => 0));


                IconView additionalImage = new IconView
                {
                    WidthRequest = 16,
                    HeightRequest = 16,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Bound by a literal name, so renaming the property on the item type silently
                // leaves this icon empty.
                additionalImage.SetBinding(IconView.SourceProperty, new Binding("AdditionalImageName"));
                additionalImage.SetDynamicResource(IconView.ForegroundProperty, nameof(Properties.AppSettings.MainColor));
                additionalImage.SetValue(RelativeLayout.XConstraintProperty, Constraint.RelativeToParent(p => 0));
                // The status icon sits on the left edge, 5 below the parent's Y, so it overlaps
                // the corner of the file icon.
                additionalImage.SetValue(RelativeLayout.YConstraintProperty, Constraint.RelativeToParent(p => p.Y + 5));

                filePathRelativeLayout.Children.Add(fileImage);
                // Added after fileImage so it is drawn on top of the file icon where the two
                // overlap.
                filePathRelativeLayout.Children.Add(additionalImage);
                mainStackLayout.Children.Add(filePathRelativeLayout);

                TwoLineLabel TwoLineLabelFileName = new TwoLineLabel();
                TwoLineLabelFileName.SetBinding(Label.TextProperty, new Binding(nameof(DocumentTaskAttachmentDto.FileName)));
                TwoLineLabelFileName.FontSize = 10;
                TwoLineLabelFileName.SetBinding(Label.FontAttributesProperty, new Binding(nameof(DocumentTaskAttachmentDto.TextAttribute)));
                TwoLineLabelFileName.VerticalOptions = LayoutOptions.FillAndExpand;
                TwoLineLabelFileName.HorizontalOptions = LayoutOptions.Fill;
                TwoLineLabelFileName.HorizontalTextAlignment = TextAlignment.Center;
                mainStackLayout.Children.Add(TwoLineLabelFileName);

                return mainStackLayout;
            });
        }
    }
}
