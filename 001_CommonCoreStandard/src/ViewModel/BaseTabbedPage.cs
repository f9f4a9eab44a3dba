using Common.CoreStandard.Tools;
using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Tabbed page bound to its view model; OnLoaded runs on the first appearing.
    /// </summary>
    public class BaseTabbedPage<TViewModel> : TabbedPage, ISubscriber where TViewModel : BaseViewModel, new()
    {
        private bool _isLoaded;

        public BaseTabbedPage() : this(new TViewModel())
        {
        }

        public BaseTabbedPage(TViewModel viewModel)
        {
            ViewModel = viewModel;
            BindingContext = viewModel;
        }

        public TViewModel ViewModel { get; }

        public NavigationPage WithinNavigationPage(bool colored = true) => NavigationExtensions.WithinNavigationPage(this, colored);

        public virtual void UnsubscribeFromMessages()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;
            OnLoaded();
        }
    }

    /// <summary>
    /// Tabbed page whose view model is the one registered with the DependencyService (a new one when none is).
    /// </summary>
    public class BaseTabbedPageDI<TViewModel> : BaseTabbedPage<TViewModel> where TViewModel : BaseViewModel, new()
    {
        public BaseTabbedPageDI() : base(DependencyService.Get<TViewModel>() ?? new TViewModel())
        {
        }
    }
}
