using System;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Sets IsRefreshing of the view model for the scope and clears it on dispose.
    /// </summary>
    public class Refreshing : IDisposable
    {
        private BaseViewModel _viewModel;

        public Refreshing(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.IsRefreshing = true;
        }

        public void Dispose()
        {
            if (_viewModel == null)
            {
                return;
            }

            _viewModel.IsRefreshing = false;
            _viewModel = null;
        }
    }
}
