// Stand-in for Rg.Plugins.Popup: a popup page is a modal ContentPage; a tap outside it comes in through SendBackgroundClick.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(object activity, object bundle) { }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public event EventHandler BackgroundClicked;

        public void SendBackgroundClick() => BackgroundClicked?.Invoke(this, EventArgs.Empty);
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => navigation.PopModalAsync(animate);
    }
}
