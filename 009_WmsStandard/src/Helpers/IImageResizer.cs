/*
 * Contract for resizing the image at a path to a width and height, reporting the outcome as a
 * bool.
 */
namespace WmsStandard.Helpers
{
    public interface IImageResizer
    {
        bool ResizeImage(string path, float width, float height);
    }
}
