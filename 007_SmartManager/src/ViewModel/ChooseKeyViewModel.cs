/*
 * Exposes a Keys collection of KeyInfoViewModel items for binding. The constructor creates it
 * empty, so the collection starts non-null.
 */
using Xamarin.Forms;
using Realms;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Tools;
using SmartManager.Helpers;
using SmartManager.Model;

namespace SmartManager.ViewModel
{
    public class ChooseKeyViewModel : BaseViewModel
    {
        private ObservableCollectionFast<KeyInfoViewModel> _keys;

        public ChooseKeyViewModel()
        {
            this.Keys = new ObservableCollectionFast<KeyInfoViewModel>();
        }

        /// <summary>
        /// Assigning a new collection raises a change notification, so bindings switch to it.
        /// </summary>
        public ObservableCollectionFast<KeyInfoViewModel> Keys
        {
            get { return this._keys; }
            set { this.SetPropertyChanged(ref this._keys, value); }
        }
    }
}
