using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
	/// <summary>
	/// Image view model.
	/// </summary>
	public class ImageViewerViewModel : BaseViewModel
	{
		#region Private variables

		private ImageSource _image;
		private string _imagePath;
		private string _tempName;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		/// <value>The image.</value>
		public ImageSource Image
		{
			get
			{
				return _image;
			}
			set
			{
				SetPropertyChanged(ref _image, value);
			}
		}

		/// <summary>
		/// Gets or sets the image path.
		/// </summary>
		/// <value>The image path.</value>
		public string ImagePath
		{
			get
			{
				return _imagePath;
			}
			set
			{
				SetPropertyChanged(ref _imagePath, value);
			}
		}

		/// <summary>
        /// Gets or sets the name of the temp.
        /// </summary>
        /// <value>The name of the temp.</value>
		public string TempName
		{
			get
			{
				return _tempName;
			}
			set
			{
				SetPropertyChanged(ref _tempName, value);
			}
		}
        #endregion
	}
}
