using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Root of the content pages; holds the type of the tips a page shows.
    /// </summary>
    public abstract class MainBaseContentPage : ContentPage
    {
        public class TipInfo
        {
            public string Title { get; set; }

            public string Description { get; set; }
        }
    }

    /// <summary>
    /// The main (menu) page of an application.
    /// </summary>
    public class MainBaseContentPage<TViewModel> : BaseContentPage<TViewModel> where TViewModel : BaseViewModel, new()
    {
    }
}
