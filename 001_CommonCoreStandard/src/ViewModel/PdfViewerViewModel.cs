using Xamarin.Forms;
using System.Security.Cryptography.X509Certificates;
using Common.CoreStandard.Helpers;

namespace Common.CoreStandard.ViewModel
{
	/// <summary>
    /// Pdf viewer view model.
    /// </summary>
	public class PdfViewerViewModel : BaseViewModel
	{
		#region Private variables

		/// <summary>
		/// Name used for the temporary copy of the document.
		/// </summary>
		private string _tempName;

		#endregion

		#region Properties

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
