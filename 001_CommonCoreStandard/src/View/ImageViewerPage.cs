/*
 * Shows one image file scaled to fit the page. The constructor fills the view model with the name,
 * temporary name and path, then binds the page title and the image source to the binding context's
 * Title and Image properties.
 */
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Shows an image file from the device; the title is the file's name.
    /// </summary>
    public class ImageViewerPage : BaseContentPage<ImageViewerViewModel>
    {
        public ImageViewerPage(string fileName, string tempName, string localFilePath)
        {
            ViewModel.Title = fileName;
            ViewModel.TempName = tempName;
            ViewModel.ImagePath = localFilePath;
            ViewModel.Image = ImageSource.FromFile(localFilePath);
            this.SetBinding(TitleProperty, nameof(ViewModel.Title));

            var image = new Image { Aspect = Aspect.AspectFit };
            image.SetBinding(Image.SourceProperty, nameof(ViewModel.Image));
            Content = image;
        }
    }
}
