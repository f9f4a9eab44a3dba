/*
 * Holds the state of a deposit-signing signature step: the list of available keys, the password, a
 * two-factor code, the sign button colour and a callback for the chosen key. KeyInfoViewModel
 * describes one key and builds a combined label from its certificate, organisation and subject
 * title. Neither class performs signing itself; both only store values that other code sets and
 * reads.
 */
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Properties;

namespace Common.CoreStandard.ViewModel
{
    public class DepositSignViewModel : BaseViewModel
    {
        private ObservableCollection<KeyInfoViewModel> _keys;
        private string _password = string.Empty;
        private string _twoFactorCode = string.Empty;
        private Color _signButtonColor;
		/// <summary>
		/// Only stored and exposed here; this class never calls it.
		/// </summary>
		private Func<DepositSignKeySelectedResult, object> _afterKeySelected;

		/// <summary>
		/// Keys starts empty, so bindings see a collection before any keys are loaded. The title
		/// and colour are taken from resources and the application's main colour.
		/// </summary>
		public DepositSignViewModel() : base()
        {
            _keys = new ObservableCollection<KeyInfoViewModel>();
            Title = Resources.DepositSignSignatureTitle;
            SignButtonColor = ApplicationBase.Current.MainAppColor;
        }

        public ObservableCollection<KeyInfoViewModel> Keys
        {
            get
            {
                return _keys;
            }
            set
            {
                SetPropertyChanged(ref _keys, value);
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

        public Color SignButtonColor
        {
            get
            {
                return _signButtonColor;
            }
            set
            {
                SetPropertyChanged(ref _signButtonColor, value);
            }
        }

		public Func<DepositSignKeySelectedResult, object> AfterKeySelected
		{
			get
			{
				return _afterKeySelected;
			}
			set
			{
				SetPropertyChanged(ref _afterKeySelected, value);
			}
		}
    }

	/// <summary>
	/// Describes one signing key by name, organisation, subject title and certificate data.
	/// </summary>
	public class KeyInfoViewModel: BaseViewModel
    {
		public KeyInfoViewModel() : base() { }

        private string _keyName;

        public string KeyName
        {
            get
            {
                return _keyName;
            }
            set
            {
                SetPropertyChanged(ref _keyName, value);
            }
        }

        private string _organisation;

        public string Organisation
        {
            get
            {
                return _organisation;
            }
            set
            {
                SetPropertyChanged(ref _organisation, value);
            }
        }

        private string _subjectTitle;

        public string SubjectTitle
        {
            get
            {
                return _subjectTitle;
            }
            set
            {
                SetPropertyChanged(ref _subjectTitle, value);
            }
        }

        /// <summary>
        /// Recomputed on every read and has no backing field. A null certificate or null part joins
        /// as empty text; for example, no certificate, organisation "Org" and title "Head" give " /
        /// Org / Head".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return CertificationInformation?.FullName + " / " + Organisation + " / " + SubjectTitle;
            }
        }

		CertificateInformation _certificateInformation;
		public CertificateInformation CertificationInformation
		{
			get
			{
				return _certificateInformation;
			}
			set
			{
				SetPropertyChanged(ref _certificateInformation, value);
			}
		}
	}
}
