using System;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Sets IsBusy of the view model for the scope and clears it on dispose.
    /// </summary>
    public class Busy : IDisposable
    {
        private BaseViewModel _viewModel;

        public Busy(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.IsBusy = true;
        }

        public void Dispose()
        {
            if (_viewModel == null)
            {
                return;
            }

            _viewModel.IsBusy = false;
            _viewModel = null;
        }
    }
}
