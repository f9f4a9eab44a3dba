/*
 * Holds one error message string, which is passed through SetPropertyChanged when set.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
	public class ErrorViewModel : BaseViewModel
	{
		private string _errorMessage;
		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				SetPropertyChanged(ref _errorMessage, value);
			}
		}
	}
}
