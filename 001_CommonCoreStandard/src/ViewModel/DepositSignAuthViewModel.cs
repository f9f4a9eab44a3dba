/*
 * Collects login, password and two-factor code for a deposit-signing sign-in and turns them into
 * an authentication request. TryAuth checks the required fields locally and otherwise returns
 * whatever DepositSignHelper.Authenticate returns.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.CoreStandard.Model;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Properties;

namespace Common.CoreStandard.ViewModel
{
	public class DepositSignAuthViewModel : BaseViewModel
	{
		private string _login = string.Empty;
		private string _password = string.Empty;
		private string _twoFactorCode = string.Empty;
		private Color _authButtonColor;
		/// <summary>
		/// Stored for callers to read; nothing in this class invokes it.
		/// </summary>
		private Func<DepositSignAuthResult, object> _afterLogin;
		public DepositSignAuthViewModel() : base()
        {
            Title = Resources.DepositSignAuthTitle;
			AuthButtonColor = ApplicationBase.Current.MainAppColor;
		}

		public string Login
		{
            get
            {
                return _login;
            }
			set
            {
				SetPropertyChanged(ref _login, value);
            }
		}
		public string Password
		{
            get
            {
                return _password;
            }
            set
            {
                SetPropertyChanged(ref _password, value);
            }
        }
        public string TwoFactorCode
		{
            get
            {
                return _twoFactorCode;
            }
            set
            {
                SetPropertyChanged(ref _twoFactorCode, value);
            }
        }

		public Color AuthButtonColor
		{
			get
			{
				return _authButtonColor;
			}
			set
			{
				SetPropertyChanged(ref _authButtonColor, value);
			}
		}

		public Func<DepositSignAuthResult, object> AfterLogin
		{
			get
			{
				return _afterLogin;
			}
			set
			{
				SetPropertyChanged(ref _afterLogin, value);
			}
		}

		public async Task<DepositSignAuthResult> TryAuth()
		{
			var res = new DepositSignAuthResult();
			// Returns early without contacting the helper. An empty TwoFactorCode is allowed and
			// is passed on as is.
			if (string.IsNullOrEmpty(this.Login) || string.IsNullOrEmpty(this.Password))
			{
				res.ErrorMessage = Resources.EnterDepositSignCredentials;
				return res;
			}

			var depositSignAuthModel = new DepositSignAuthModel
			{
				Login = this.Login,
				Password = this.Password,
				TwoFactorCode = this.TwoFactorCode
			};

			// The helper's result replaces the local one whole, so its error message, if any,
			// comes from the helper.
			var authResult = await DepositSignHelper.Authenticate(depositSignAuthModel);
			res = authResult;

			return res;
		}
	}
}
