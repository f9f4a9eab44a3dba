/*
 * Signs a server-issued GUID for sign-in, using one of three methods: a key file with a password,
 * a mobile operator ID, or a deposit sign account. The bindable properties hold the user's
 * choices. The SignIn command runs signIn under a loading dialog; signIn gets the GUID, signs it
 * with the selected method and hands the signature to a login step together with the SignedIn
 * event. OnAppearinng must run before a certification center can be picked, because it fills KCCs
 * and KCCsNames. SecureConnectionViewModel reuses the key handling, InitKeyForiOS and
 * ValidateInputData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Common.CoreStandard.Helpers;
using EUSignStandardCommon.Model;
using Xamarin.Forms;
using EUSignStandardCommon;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Properties;
using Acr.UserDialogs;
using Common.CoreStandard.Repository;
using Common.CoreStandard.Tools;
using Common.CoreStandard.WebService;

namespace Common.CoreStandard.ViewModel
{
    public class SignatureLoginViewModel : BaseViewModel
    {
        #region Commands

        /// <summary>
        /// Created on first access and cached, so bindings share one command; the whole signIn run
        /// is wrapped in a loading dialog.
        /// </summary>
        private Command _signIn;
        public Command SignIn
        {
            get
            {
                return _signIn ?? (_signIn = new Command(async () => await signIn().ExecuteWithLoading(Resources.SigningIn)));
            }
        }

        #endregion

        #region Properies

        /// <summary>
        /// Star height on Android and zero height elsewhere, so the hardware key row only takes up
        /// space on Android.
        /// </summary>
        public GridLength HardwareKeyHeight
        {
            get { return Device.RuntimePlatform == Device.Android ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute); }
        }

        private bool _isMobileID;
        public bool IsMobileID
        {
            get { return _isMobileID; }
            set
            {
                SetPropertyChanged(ref _isMobileID, value);
            }
        }

        private bool _isDepositSign;
        public bool IsDepositSign
        {
            get { return _isDepositSign; }
            set
            {
                SetPropertyChanged(ref _isDepositSign, value);
            }
        }

        private bool _isEds;
        public bool IsEds
        {
            get { return _isEds; }
            set
            {
                SetPropertyChanged(ref _isEds, value);
            }
        }

        /// <summary>
        /// Filled by the constructor with three operators, each paired with its enum name.
        /// </summary>
        private List<MobileID> _operators;
        public List<MobileID> Operators
        {
            get { return _operators; }
            set
            {
                SetPropertyChanged(ref _operators, value);
            }
        }

        private MobileID _selectedOperator;
        public MobileID SelectedOperator
        {
            get { return _selectedOperator; }
            set
            {
                SetPropertyChanged(ref _selectedOperator, value);
            }
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                SetPropertyChanged(ref _phoneNumber, value);
            }
        }

        private bool _useHardwareKey;
        public bool UseHardwareKey
        {
            get { return _useHardwareKey; }
            set
            {
                SetPropertyChanged(ref _useHardwareKey, value);
            }
        }

        private EUSignStandardCommon.Model.KCC _certificationCenter;
        public EUSignStandardCommon.Model.KCC CertificationCenter
        {
            get { return _certificationCenter; }
            set
            {
                SetPropertyChanged(ref _certificationCenter, value);
            }
        }

        /// <summary>
        /// KCCsNames holds the first name of each center in the same order, so an index picked from
        /// the names points to the same center in KCCs.
        /// </summary>
        private ObservableCollection<EUSignStandardCommon.Model.KCC> _kccs;
        public ObservableCollection<EUSignStandardCommon.Model.KCC> KCCs
        {
            get { return _kccs; }
            set
            {
                SetPropertyChanged(ref _kccs, value);
            }
        }

        private ObservableCollection<String> _kccsNames;
        public ObservableCollection<String> KCCsNames
        {
            get { return _kccsNames; }
            set
            {
                SetPropertyChanged(ref _kccsNames, value);
            }
        }

        private List<SignTypeViewModel> _signTypes;
        public List<SignTypeViewModel> SignTypes
        {
            get { return _signTypes; }
            set
            {
                SetPropertyChanged(ref _signTypes, value);
            }
        }

        /// <summary>
        /// Falls back to the first sign type when nothing is selected, which is FileKey given the
        /// constructor's order; it is null if SignTypes is empty.
        /// </summary>
        private SignTypeViewModel _selectedSignType;
        public SignTypeViewModel SelectedSignType
        {
            get
            {
                return _selectedSignType ?? (_selectedSignType = SignTypes.FirstOrDefault());
            }
            set
            {
                SetPropertyChanged(ref _selectedSignType, value);
            }
        }

        private ObservableCollection<KeyInfoViewModel> _depositSignkeys;
        public ObservableCollection<KeyInfoViewModel> DepositSignKeys
        {
            get { return _depositSignkeys; }
            set
            {
                SetPropertyChanged(ref _depositSignkeys, value);
            }
        }

        private KeyInfoViewModel _selectedDepositSignKey;
        public KeyInfoViewModel SelectedDepositSignKey
        {
            get { return _selectedDepositSignKey; }
            set
            {
                SetPropertyChanged(ref _selectedDepositSignKey, value);
            }
        }

        private string _depositSignAccountButtonText = Resources.LoginDepositSignAccount;
        public string DepositSignAccountButtonText
        {
            get { return _depositSignAccountButtonText; }
            set
            {
                SetPropertyChanged(ref _depositSignAccountButtonText, value);
            }
        }

        public Color ButtonColor => ApplicationBase.Current.MainAppColor;

        /// <summary>
        /// Must be true before deposit signing; otherwise signIn refuses and asks the user to log
        /// into the deposit sign account first.
        /// </summary>
        private bool _isDepositSignKeyControlsVisible;
        public bool IsDepositSignKeyControlsVisible
        {
            get { return _isDepositSignKeyControlsVisible; }
            set
            {
                SetPropertyChanged(ref _isDepositSignKeyControlsVisible, value);
            }
        }

        /// <summary>
        /// Test centers are kept only when the signature settings mark the app as a test one;
        /// otherwise only centers with IsTest false remain. Any exception is swallowed, so a failed
        /// update shows no message.
        /// </summary>
        public async Task OnAppearinng()
        {
            try
            {
                var glSign = await GlSignRepository.GetGlSignBeforeLogin();
                var isTest = GlSignHelper.IsTest(glSign);
                var certificationCenters = await CertificationUpdateHelper.UpdateCertification(isTest);
                KCCs = new ObservableCollection<EUSignStandardCommon.Model.KCC>(certificationCenters.Where(c => isTest || !c.IsTest));
                KCCsNames = new ObservableCollection<string>();
                foreach (var item in KCCs)
                {
                    KCCsNames.Add(item.Names[0]);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Matches on each center's first name, e.g. with names A, B, C and a selected center named
        /// B it returns 1; with no match or an empty list it returns 0, the first entry.
        /// </summary>
        public int GetCurrentCenterIndex()
        {
            for (int i = 0; i < KCCs.Count; i++)
            {
                if (CertificationCenter.Names[0] == KCCs[i].Names[0])
                {
                    return i;
                }
            }

            return 0;
        }

        private KeyBase _key;
        public KeyBase Key
        {
            get { return _key; }
            set
            {
                SetPropertyChanged(ref _key, value);
            }
        }

        /// <summary>
        /// Setting a file also sets KeyName from the file's name, and that in turn clears
        /// UseSavedKey and Password.
        /// </summary>
        private IFile _keyFile;
        public IFile KeyFile
        {
            get { return _keyFile; }
            set
            {
                SetPropertyChanged(ref _keyFile, value);
                KeyName = value.Name;
            }
        }

        /// <summary>
        /// A new key name means a fresh key was chosen, so the saved key flag is cleared and the
        /// old password is dropped; code that loads a saved key must set UseSavedKey after this.
        /// </summary>
        private String _keyName = Resources.Key + " " + Resources.NotSpecifiedLower;
        public String KeyName
        {
            get { return _keyName; }
            set
            {
                SetPropertyChanged(ref _keyName, value);
                UseSavedKey = false;
                Password = string.Empty;
            }
        }

        /// <summary>
        /// Also rebuilds KeysNames from the given list, in file order.
        /// </summary>
        private List<IFile> _keysFiles;
        public List<IFile> KeysFiles
        {
            get { return _keysFiles; }
            set
            {
                SetPropertyChanged(ref _keysFiles, value);
                KeysNames = new List<string>();
                foreach (var keyFile in value)
                {
                    KeysNames.Add(keyFile.Name);
                }
            }
        }

        private List<string> _keysNames;
        public List<string> KeysNames
        {
            get { return _keysNames; }
            set
            {
                SetPropertyChanged(ref _keysNames, value);
            }
        }



        private string _password;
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

        /// <summary>
        /// Set only by this class and its subclasses; when true, validation does not require Key.
        /// </summary>
        private bool _useSavedKey;
        public bool UseSavedKey
        {
            get { return _useSavedKey; }
            protected set
            {
                SetPropertyChanged(ref _useSavedKey, value);
            }
        }

        private string _depositSignPassword;
        public string DepositSignPassword
        {
            get
            {
                return _depositSignPassword;
            }
            set
            {
                SetPropertyChanged(ref _depositSignPassword, value);
            }
        }

        private string _twoFactorCode;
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

        public event EventHandler<EventArgs> SignedIn;
        /// <summary>
        /// Each branch shows a toast and returns at the first missing input or failed step, so
        /// login is only attempted once a signature is in hand.
        /// </summary>
        private async Task signIn()
        {
            // Without a GUID from the server there is nothing to sign, so no method is tried.
            var guid = await SingInHelper.GetGuid();
            if (String.IsNullOrEmpty(guid))
            {
                ApplicationBase.Current.ShowToast(Resources.NoDataForSign, ToastPosition.Bottom);
                return;
            }

            switch (SelectedSignType.SignType)
            {
                case SignType.DepositSign:
                    if (!IsDepositSignKeyControlsVisible)
                    {
                        ApplicationBase.Current.ShowToast(Resources.FirstLoginDepositSignAccount, ToastPosition.Bottom);
                        return;
                    }

                    if (SelectedDepositSignKey == null || String.IsNullOrWhiteSpace(DepositSignPassword))
                    {
                        ApplicationBase.Current.ShowToast(Resources.DepositSignEnterKeyAndPassword, ToastPosition.Bottom);
                        return;
                    }
                        

                    // The GUID is sent as Base64 together with the account key name, the password
                    // and the two-factor code; TwoFactorCode may be empty, because only the key
                    // and the password are checked above.
                    var depositSignedModel = new DepositSignModel()
                    {
                        FileData = guid.ToBase64(),
                        KeyName = SelectedDepositSignKey.KeyName,
                        Password = DepositSignPassword,
                        TwoFactorCode = TwoFactorCode
                    };

                    var result = await DepositSignHelper.SignFile(depositSignedModel);

                    if (!result.Success)
                    {
                        ApplicationBase.Current.ShowToast(result.ErrorMessage, ToastPosition.Bottom);
                        return;
                    }

                    // The signed data and the SignedIn event go to the shared login step.
                    await SingInHelper.LogIn(guid, result.SignedData, SignedIn, this).ExecuteWithLoading(Resources.SigningIn);
                    break;
                case SignType.MobileId:
                    if (SelectedOperator == null)
                    {
                        ApplicationBase.Current.ShowToast(Resources.ChooseAnOperator, ToastPosition.Bottom);
                        return;
                    }

                    // The phone number is passed as entered; a null reply from the operator
                    // request is reported as a likely wrong number.
                    var mobileModel = new MobileModel
                    {
                        Data = guid.ToBase64(),
                        Operators = SelectedOperator.OperatorCode,
                        Phone = PhoneNumber
                    };
                    var mobileID = await AltLoginRepository.MobileIDSign(mobileModel);

                    if (mobileID == null)
                    {
                        ApplicationBase.Current.ShowToast(Resources.CheckThePhoneNumberIsCorrect, ToastPosition.Bottom);
                        return;
                    }

                    await SingInHelper.LogIn(guid, mobileID.Sign, SignedIn, this).ExecuteWithLoading(Resources.SigningIn);
                    break;
                case SignType.FileKey:

                    // On iOS a picked key file must first be read into a PrivateKey; when no file
                    // was picked, the existing Key is used.
                    if (Device.RuntimePlatform == Device.iOS && KeyFile != null)
                    {
                        var keyInit = await InitKeyForiOS();
                        if (!keyInit)
                        {
                            ApplicationBase.Current.ShowToast(Resources.ErrorWhileKeyOpening, ToastPosition.Bottom);
                            return;
                        }
                    }
                    string validationMessage = ValidateInputData();
                    if (!string.IsNullOrEmpty(validationMessage))
                    {
                        ApplicationBase.Current.ShowToast(validationMessage + " " + Resources.NotSpecifiedLower, ToastPosition.Bottom);
                        return;
                    }

                    // The signed bytes are the UTF-8 text of the GUID's Base64 form, not the GUID
                    // text itself.
                    var data = Encoding.UTF8.GetBytes(guid.ToBase64());

                    var result1 = await SignatureManager.SignOnce(data, Key, Password, CertificationCenter);

                    if (!result1.Success)
                    {
                        ApplicationBase.Current.ShowToast(result1.Error, ToastPosition.Bottom);
                        return;
                    }

                    // The login payload is JSON holding the GUID and the signature under the GUID
                    // and SIGN keys.
                    var authData = new Dictionary<string, string>
                {
                    {"GUID", guid},
                    {"SIGN", result1.Signature}
                };
                    var jsonString = JsonConvert.SerializeObject(authData);
                    // Declared as null first so the lambda can refer to itself and unsubscribe
                    // after the first event; later alternative logins therefore don't raise
                    // SignedIn again on this model.
                    EventHandler<EventArgs> loginedHandler = null;
                    loginedHandler = (sender, args) =>
                    {
                        SignedIn?.Invoke(this, new EventArgs());
                        LoginHelper.LoginedAlternative -= loginedHandler;
                    };

                    // Subscribed before the login call so that an event raised during the call is
                    // not missed.
                    LoginHelper.LoginedAlternative += loginedHandler;
                    await LoginHelper.LoginAlternative(jsonString, 5);

                    break;
            }
        }

        /// <summary>
        /// Reads the whole key file into memory and replaces Key with a PrivateKey named after the
        /// file; KeyFile must be set before this is called.
        /// </summary>
        protected async Task<bool> InitKeyForiOS()
        {

            byte[] data;
            using (var stream = KeyFile.Open(FileAccess.Read))
            {
                using (var recourceStream = new MemoryStream())
                {
                    stream.CopyTo(recourceStream);
                    data = recourceStream.ToArray();
                }
            }

            if (data == null)
            {
                return false;
            }

            Key = new PrivateKey
            {
                KeyData = data,
                Name = KeyFile.Name
            };

            return true;
        }

        /// <summary>
        /// Returns the label of the first missing field, which callers follow with a not-specified
        /// word, or null when everything is set; the certification center is checked before the
        /// key.
        /// </summary>
        protected virtual string ValidateInputData()
        {
            if (CertificationCenter == null)
            {
                return Resources.Certificate;
            }
            // A saved key is referred to by its name, so Key is only needed when no saved key is
            // used.
            if (!UseSavedKey && Key == null)
            {
                return Resources.Key;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Sets up the operator list and the three sign types and starts in key signing mode;
        /// FileKey is listed first, so it is the default selection.
        /// </summary>
        public SignatureLoginViewModel()
        {
            Operators = new List<MobileID>
            {
                new MobileID(EUSignStandardCommon.Model.Operators.lifecell, Enum.GetName(typeof(EUSignStandardCommon.Model.Operators), EUSignStandardCommon.Model.Operators.lifecell)),
                new MobileID(EUSignStandardCommon.Model.Operators.kyivstar, Enum.GetName(typeof(EUSignStandardCommon.Model.Operators), EUSignStandardCommon.Model.Operators.kyivstar)),
                new MobileID(EUSignStandardCommon.Model.Operators.vodafone, Enum.GetName(typeof(EUSignStandardCommon.Model.Operators), EUSignStandardCommon.Model.Operators.vodafone))
            };
            SignTypes = new List<SignTypeViewModel>()
            {
                new SignTypeViewModel()
                {
                    SignType = SignType.FileKey,
                    SignTypeName = Resources.SignTypeFileKeyName
                },
                new SignTypeViewModel()
                {
                    SignType = SignType.MobileId,
                    SignTypeName = Resources.SignTypeMobileIdName
                },
                new SignTypeViewModel()
                {
                    SignType = SignType.DepositSign,
                    SignTypeName = Resources.SignTypeDepositSignName
                },
            };

            SelectedSignType = SignTypes.FirstOrDefault();
            IsEds = true;
            IsMobileID = false;
            IsDepositSign = false;

            // Starts empty so bindings have a collection before any deposit sign keys are loaded.
            DepositSignKeys = new ObservableCollection<KeyInfoViewModel>();

        }
    }
}
