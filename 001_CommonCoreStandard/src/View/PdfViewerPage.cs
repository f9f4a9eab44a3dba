using Common.CoreStandard.Controls;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Shows a PDF file from the device; the title is the document's name.
    /// </summary>
    public class PdfViewerPage : BaseContentPage<PdfViewerViewModel>
    {
        public PdfViewerPage(string title, string tempName, string localFilePath)
        {
            ViewModel.Title = title;
            ViewModel.TempName = tempName;
            this.SetBinding(TitleProperty, nameof(ViewModel.Title));
            Content = new PdfView { Uri = localFilePath };
        }
    }
}
