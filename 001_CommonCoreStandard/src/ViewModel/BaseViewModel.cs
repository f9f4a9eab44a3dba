using System.ComponentModel;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Base of the view models: the title and the busy and refreshing states the pages bind to.
    /// </summary>
    public class BaseViewModel : BaseNotify
    {
        private string _title;
        private bool _isBusy;
        private bool _isRefreshing;

        public string Title
        {
            get { return _title; }
            set { SetPropertyChanged(ref _title, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (SetPropertyChanged(ref _isBusy, value))
                {
                    SetPropertyChanged(nameof(IsNotBusy));
                }
            }
        }

        public bool IsNotBusy => !IsBusy;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetPropertyChanged(ref _isRefreshing, value); }
        }
    }
}
