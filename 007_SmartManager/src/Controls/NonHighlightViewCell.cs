using Xamarin.Forms;

namespace SmartManager.Controls
{
    /// <summary>
    /// A cell that a platform renderer shows without the tap highlight.
    /// </summary>
    public class NonHighlightViewCell : ViewCell
    {
    }
}
