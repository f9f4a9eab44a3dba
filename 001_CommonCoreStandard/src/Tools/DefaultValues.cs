using Xamarin.Forms;

namespace Common.CoreStandard.Tools
{
    public static class DefaultValues
    {
        /// <summary>
        /// Keeps a page's content below the iOS status bar.
        /// </summary>
        public static Thickness DefaultThickness => new Thickness(0, Device.RuntimePlatform == Device.iOS ? 20 : 0, 0, 0);
    }
}
