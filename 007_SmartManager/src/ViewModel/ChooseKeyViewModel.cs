using Xamarin.Forms;
using Realms;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Tools;
using SmartManager.Helpers;
using SmartManager.Model;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// Holds the keys the user can pick from. The list starts empty and nothing here fills it.
    /// </summary>
    public class ChooseKeyViewModel : BaseViewModel
    {
        private ObservableCollectionFast<KeyViewModel> _keys;

        public ChooseKeyViewModel()
        {
            this.Keys = new ObservableCollectionFast<KeyViewModel>();
        }

        public ObservableCollectionFast<KeyViewModel> Keys
        {
            get { return this._keys; }
            set { this.SetPropertyChanged(ref this._keys, value); }
        }
    }
}
