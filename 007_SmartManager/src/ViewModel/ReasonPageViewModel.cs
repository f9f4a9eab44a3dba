using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    public class ReasonPageViewModel : BaseViewModel
    {
        private string _reason;

        public string Reason
        {
            get => _reason;
            set => SetPropertyChanged(ref _reason, value);
        }

        /// <summary>
        /// Toast text shown when the user confirms an empty reason.
        /// </summary>
        public string EmptyError { get; set; }
    }
}
