using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
	/// <summary>
	/// Hardware key view model.
	/// </summary>
	public class HarwareKeyViewModel : BaseViewModel
	{
		#region Private variables

		/// <summary>
		/// Selected position in the key type list.
		/// </summary>
		private int _typeIndex;
		/// <summary>
		/// Selected position in the device list.
		/// </summary>
		private int _deviceIndex;
		private string _name;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the type index.
		/// </summary>
		/// <value>The type index.</value>
		public int TypeIndex {
			get {
				return _typeIndex;
			}
			set {
				SetPropertyChanged (ref _typeIndex, value);
			}
		}

		/// <summary>
		/// Gets or sets the device index.
		/// </summary>
		/// <value>The device index.</value>
		public int DeviceIndex {
			get {
				return _deviceIndex;
			}
			set {
				SetPropertyChanged (ref _deviceIndex, value);
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
				return _name;
			}
			set {
				SetPropertyChanged (ref _name, value);
			}
		}

		#endregion
	}
}
