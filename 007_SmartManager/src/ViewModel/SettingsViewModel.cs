/*
 * Backs the settings screen: most properties raise a change notification and write the new value
 * through to one of three persisted stores, which are EUSettings, the shared Common.CoreStandard
 * settings and the app's own Helpers.Settings. Stored values come back in one of two ways: lazily
 * on the first get while the backing field is still null, or once per instance through field
 * initializers. Pickers call a Load* method to build display names from a fixed dictionary, then
 * pass the chosen index to the matching Select* method, which maps it back to the dictionary key
 * by position. The async methods use the delegated-user repository, the local Realm store and the
 * signature manager, and update the same properties when they succeed.
 */
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.ViewModel;
using EUSignStandardCommon;
using EUSignStandardCommon.Helpers;
using EUSignStandardCommon.Model;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Properties;
using SmartManager.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using KCC = EUSignStandardCommon.Model.KCC;

namespace SmartManager.ViewModel
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Opened in the constructor and read by GetDelegatedUsers to find locally stored user
        /// photos.
        /// </summary>
        private Realm               _realm;

        /// <summary>
        /// These three flags only raise notifications; nothing in this class persists them.
        /// </summary>
        private bool _resolutionCreating;
        private bool _resolutionChangingStatus;
        private bool _resoltionNewComment;
        
        private ObservableCollection<KCC> _keyCertificationCenters;
        private KCC                       _currentCenter;

        private string _privateKeyName;

        private bool _checkOperatively;

        private User   _delegatedUser;
        private string _delegatedUserName;

        private bool _showCoachMarks;

        private List<MobileID> _operators;
        private MobileID       _selectedOperator;
        private string         _phoneNumber;

        private string                               _depositSignKeyName;
        private ObservableCollection<KeyInfoViewModel> _depositSignkeys;

        private List<SignTypeViewModel> _signTypes;
        private SignTypeViewModel _selectedSignType;

        public List<string> LanguageOptions { get; set; }

        public List<string> CardsTemplates { get; set; }

        public List<string> SubtasksTemplates { get; set; }

        /// <summary>
        /// UWP has been changed approach to display icon on buttons, reason - to get all supported icon sizes
        /// </summary>
        public string DoneIcon => Device.RuntimePlatform == "UWP" ? "accept_blue.png" : null;

        public bool ResolutionCreating
        {
            get => _resolutionCreating;
            set => SetPropertyChanged(ref _resolutionCreating, value);
        }

        public bool ResolutionChangingStatus
        {
            get => _resolutionChangingStatus;
            set => SetPropertyChanged(ref _resolutionChangingStatus, value);
        }

        public bool ResoltionNewComment
        {
            get => _resoltionNewComment;
            set => SetPropertyChanged(ref _resoltionNewComment, value);
        }

        public ObservableCollection<KCC> KeyCertificationCenters
        {
            get => _keyCertificationCenters;
            set => SetPropertyChanged(ref _keyCertificationCenters, value);
        }

        public KCC CurrentCenter
        {
            // Loads the stored centre on first read. Once a centre is cached, later changes to
            // EUSettings are not seen here. While the store holds null, every read asks the store
            // again.
            get => _currentCenter ?? (_currentCenter = EUSettings.CertificationCenter);
            set
            {
                SetPropertyChanged(ref _currentCenter, value, nameof(CurrentCenter));

                EUSettings.CertificationCenter = value;
            }
        }

        /// <summary>
        /// Finds the stored centre by comparing first names and falls back to 0. With centres [A,
        /// B, C], a stored B gives 1. A stored D, or an empty list, gives 0, so the first entry is
        /// shown.
        /// </summary>
        public int GetCurrentCenterIndex()
        {
            for (var j = 0; j < KeyCertificationCenters.Count; j++)
            {
                // Throws if any Names array is empty; with no centre stored nothing matches.
                if (CurrentCenter?.Names[0] == KeyCertificationCenters[j].Names[0])
                    return j;
            }
            return 0;
        }

        public List<string> PrivateKeysNames { get; set; }

        public string PrivateKeyName
        {
            // Same lazy pattern as CurrentCenter, reading the key name from EUSettings.
            get => _privateKeyName ?? (_privateKeyName = EUSettings.PrivateKeyName);
            set
            {
                SetPropertyChanged(ref _privateKeyName, value);

                EUSettings.PrivateKeyName = value;
            }
        }

        public int GetPrivateKeyIndex() => GetPrivateKeyIndex(PrivateKeyName);

        /// <summary>
        /// Uses a case-insensitive ordinal match, so "Key.jks" finds "key.JKS". It returns -1 for a
        /// null name or when nothing matches.
        /// </summary>
        public int GetPrivateKeyIndex(string privateKeysName)
        {
            if (privateKeysName == null)
                return -1;

            for (var j = 0; j < PrivateKeysNames.Count; j++)
            {
                if (privateKeysName.Equals(PrivateKeysNames[j], StringComparison.OrdinalIgnoreCase))
                    return j;
            }
            return -1;
        }
        
        /// <summary>
        /// This property and the next three start from values read by the field initializers at the
        /// end of the class, so their getters never go back to the store.
        /// </summary>
        public HardwareKey HardwareKey
        {
            get => _hardwareKey;
            set
            {
                SetPropertyChanged(ref _hardwareKey, value);

                EUSettings.HardwareKey = value;
            }
        }

        public bool UseHardwareKey
        {
            get => _useHardwareKey;
            set
            {
                SetPropertyChanged(ref _useHardwareKey, value);
                
                EUSettings.UseHardwareKey = value;
            }
        }

        public bool IsOfflineMode
        {
            get => _isOfflineMode;
            set
            {
                SetPropertyChanged(ref _isOfflineMode, value);

                EUSettings.IsOfflineMode = value;
            }
        }

        public bool IsLoggingEnabled
        {
            get => _isLoggingEnabled;
            set
            {
                SetPropertyChanged(ref _isLoggingEnabled, value);

                // The logging flag lives in the shared Common.CoreStandard settings, not in
                // EUSettings.
                Common.CoreStandard.Helpers.Settings.IsLoggingEnabled = value;
            }
        }
        
        /// <summary>
        /// Only notifies; the value is not persisted here.
        /// </summary>
        public bool CheckOperatively
        {
            get => _checkOperatively;
            set => SetPropertyChanged(ref _checkOperatively, value);
        }

        public User DelegatedUser
        {
            get => _delegatedUser ?? (_delegatedUser = Helpers.Settings.CurrentUser);
            set
            {
                SetPropertyChanged(ref _delegatedUser, value);    
                    
                // Expects a non-null user, because Name is read before the user is stored.
                // Refreshing the name field here keeps a cached name from lagging behind the new
                // user.
                DelegatedUserName = value.Name;

                Helpers.Settings.CurrentUser = value;
            }
        }

        public string DelegatedUserName
        {
            // Falls back to the current user's name without caching it, so until a name is set
            // this follows DelegatedUser.
            get => _delegatedUserName ?? DelegatedUser.Name;
            set => SetPropertyChanged(ref _delegatedUserName, value);
        }

        public bool ShowTips
        {
            // Starts false for every new instance; it is not read from settings.
            get => _showCoachMarks;
            set
            {
                SetPropertyChanged(ref _showCoachMarks, value);
                
                // Turning tips on empties the set of already-shown tips, so every tip appears
                // again, and a toast asks for an app reload. Turning tips off only changes the
                // field.
                if (value)
                {
                    Common.CoreStandard.Helpers.Settings.ShowedTips = new HashSet<string>();
                    ApplicationBase.Current.ShowToast(SmartManager.Properties.Resources.NeedReloadApp);
                }
            }
        }

        public List<MobileID> Operators
        {
            get => _operators;
            set => SetPropertyChanged(ref _operators, value);
        }

        public MobileID SelectedOperator
        {
            // Matches the stored operator by OperatorCode. With nothing stored, the comparison is
            // against null, which yields null unless an operator has a null code. This relies on
            // Operators being filled, which the constructor does.
            get => _selectedOperator ?? (_selectedOperator = Operators.FirstOrDefault(oper => oper.OperatorCode == Helpers.Settings.MobileIdOperator?.OperatorCode));
            set
            {
                SetPropertyChanged(ref _selectedOperator, value);

                // Stores a new MobileIdOperator that holds only the code and name; a null
                // selection clears the stored operator.
                Helpers.Settings.MobileIdOperator = value != null
                    ? new MobileIdOperator {OperatorCode = value.OperatorCode, OperatorName = value.OperatorName}
                    : null;
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber ?? (_phoneNumber = Helpers.Settings.PhoneNumber);
            set
            {
                SetPropertyChanged(ref _phoneNumber, value);

                Helpers.Settings.PhoneNumber = value;
            }
        }
        
        public string DepositSignKeyName
        {
            get => _depositSignKeyName ?? (_depositSignKeyName = Common.CoreStandard.Helpers.Settings.DepositSignKeyName);
            set
            {
                SetPropertyChanged(ref _depositSignKeyName, value);
                
                Common.CoreStandard.Helpers.Settings.DepositSignKeyName = value;
            }
        }

        public ObservableCollection<KeyInfoViewModel> DepositSignKeys
        {
            get => _depositSignkeys;
            set => SetPropertyChanged(ref _depositSignkeys, value);
        }
        
        public List<SignTypeViewModel> SignTypes
        {
            get => _signTypes;
            set => SetPropertyChanged(ref _signTypes, value);
        }

        public SignTypeViewModel SelectedSignType
        {
            // Same lazy lookup as SelectedOperator, matched against the stored SignType. It needs
            // SignTypes to be filled by the constructor.
            get => _selectedSignType ?? (_selectedSignType = SignTypes.FirstOrDefault(oper => oper.SignType == Common.CoreStandard.Helpers.Settings.SignType));
            set
            {
                SetPropertyChanged(ref _selectedSignType, value);

                // Clearing the selection stores SignType.File instead of leaving no sign type.
                Common.CoreStandard.Helpers.Settings.SignType = value == null ? SignType.File : value.SignType;
            }
        }

        public string DepositSignAccountButtonText
        {
            get => _depositSignAccountButtonText;
            set => SetPropertyChanged(ref _depositSignAccountButtonText, value);
        }

        public bool IsDepositSignLoginButton
        {
            get => _isDepositSignLoginButton;
            set => SetPropertyChanged(ref _isDepositSignLoginButton, value);
        }
        
        /// <summary>
        /// Keys are the culture codes that SelectNewLanguage stores; values are the localized names
        /// shown in the picker.
        /// </summary>
        public Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>
        {
            {"ru", Resources.Russian},
            {"uk", Resources.Ukrainian},
            {"en", Resources.English}
        };

        /// <summary>
        /// Each entry's position in this dictionary is its picker index, for example 2 for Compact.
        /// </summary>
        public Dictionary<Helpers.Settings.CardsTemplate, string> CardsTemplateDictionary = new Dictionary<Helpers.Settings.CardsTemplate, string>
        {
            {Helpers.Settings.CardsTemplate.Source, Resources.Source},
            {Helpers.Settings.CardsTemplate.Task, Resources.Task},
            {Helpers.Settings.CardsTemplate.Compact, Resources.Compact}
        };

        public Dictionary<Helpers.Settings.SubtasksTemplate, string> SubtasksTemplateDictionary = new Dictionary<Helpers.Settings.SubtasksTemplate, string>
        {
            {Helpers.Settings.SubtasksTemplate.Complex, Resources.Complex},
            {Helpers.Settings.SubtasksTemplate.Compact, Resources.Compact}
        };
        
        public SettingsViewModel()
        {
            Title = Resources.Settings;

            LanguageOptions = new List<string>();

            KeyCertificationCenters = new ObservableCollection<KCC>();

            // A fixed list of three operators, each built from its operator constant and that
            // constant's name.
            Operators = new List<MobileID>
            {
                new MobileID(EUSignStandardCommon.Model.Operators.ASOperator, nameof(EUSignStandardCommon.Model.Operators.ASOperator)),
                new MobileID(EUSignStandardCommon.Model.Operators.KSOperator, nameof(EUSignStandardCommon.Model.Operators.KSOperator)),
                new MobileID(EUSignStandardCommon.Model.Operators.VFOperator, nameof(EUSignStandardCommon.Model.Operators.VFOperator))
            };

            // Four sign types in picker order; SelectedSignType picks among these.
            SignTypes = new List<SignTypeViewModel>
            {
                new SignTypeViewModel
                {
                    SignType = SignType.File,
                    SignTypeName = Common.CoreStandard.Properties.Resources.SignTypeFileKeyName
                },
                new SignTypeViewModel
                {
                    SignType = SignType.MobileId,
                    SignTypeName = Common.CoreStandard.Properties.Resources.SignTypeMobileIdName
                },
                new SignTypeViewModel
                {
                    SignType = SignType.DepositSign,
                    SignTypeName = Common.CoreStandard.Properties.Resources.SignTypeDepositSignName
                },
                new SignTypeViewModel
                {
                    SignType = SignType.HardwareKey,
                    SignTypeName = Common.CoreStandard.Properties.Resources.SignTypeHardwareKeyName
                },
            };
            DepositSignKeys = new ObservableCollection<KeyInfoViewModel>();

            // Fetched once per view model and reused by every call to GetDelegatedUsers.
            _realm = RealmHelper.GetInstance();
        }
        
        public void SelectNewLanguage(int languageIndex)
        {
            // Maps the picker index back to a culture code by position, so index 1 gives "uk".
            // This matches only because LoadLanguageOptions lists values from the same dictionary
            // in the same order. ElementAt throws ArgumentOutOfRangeException for an index outside
            // 0 to 2.
            Common.CoreStandard.Helpers.Settings.Culture = LanguageDictionary.ElementAt(languageIndex).Key;
        }

        public void LoadLanguageOptions()
        {
            // Assigns a new list through a plain auto-property, which raises no change
            // notification.
            LanguageOptions = LanguageDictionary.Select(languageOption => languageOption.Value).ToList();
        }

        public void SelectCardsTemplate(int index)
        {
            // Same positional mapping as SelectNewLanguage: index 0 gives Source and 2 gives
            // Compact.
            global::SmartManager.Helpers.Settings.CurrentCardsTemplate = CardsTemplateDictionary.ElementAt(index).Key;
        }

        public void LoadCardsTemplate()
        {
            CardsTemplates = CardsTemplateDictionary.Select(style => style.Value).ToList();
        }

        public void SelectSubtasksTemplate(int index)
        {
            // Index 0 gives Complex and 1 gives Compact; any other index throws.
            global::SmartManager.Helpers.Settings.CurrentSubtasksTemplate = SubtasksTemplateDictionary.ElementAt(index).Key;
        }

        public void LoadSubtasksTemplate()
        {
            SubtasksTemplates = SubtasksTemplateDictionary.Select(style => style.Value).ToList();
        }

        public async Task<List<User>> GetDelegatedUsers()
        {
            var users = new List<User>();
            
            var delegatedUsers = await DelegatedUserRepository.GetUsers();

            // A null or empty repository result becomes an empty list rather than null.
            if (delegatedUsers == null || delegatedUsers.Count == 0)
            {
                return users;
            }

            // Reads all UserInfo rows into memory once, so each user is matched in that list
            // instead of with a query per user.
            var usersInfo = _realm.All<UserInfo>().ToList();
            
            foreach (var user in delegatedUsers)
            {
                // A user with no local UserInfo row gets a null PhotoName.
                var photo = usersInfo.FirstOrDefault(u => u.Id == user.UserId)?.PhotoName;
                
                users.Add(new User{Id = user.UserId, Name = user.Name, PhotoName = photo });
            }
            
            return users;
        }

        public async Task<bool> ChangeDelegatedUser(User user)
        {
            var response = await DelegatedUserRepository.SelectUser(user.Id);
            
            var status = false;
                
            // The selection counts only when the response has a SUCCESS entry that converts to
            // true. Otherwise the current delegated user is kept and false is returned.
            if (response.ContainsKey("SUCCESS") && Convert.ToBoolean(response["SUCCESS"]))
            {
                status = true;
                // Goes through the property setter, so the displayed name and the stored current
                // user change as well.
                DelegatedUser = user;
            }

            return status;
        }
        
        public async Task<bool> SelectKey(string keyName)
        {
            // The loading dialog is passed to ReadPrivateKey and retitled below; both paths hide
            // it before returning.
            var loading = UserDialogs.Instance.Loading(Resources.PrivateKeyReading);

            // The key is read for the stored user id and server id.
            var readedResult = await SignatureManager.ReadPrivateKey(keyName, Common.CoreStandard.Helpers.Settings.StorageUserId, Common.CoreStandard.Helpers.Settings.ServerId, loading);

            if (readedResult.Success)
            {
                PrivateKeyName = keyName;
                // With secure connection on, a connection is set up using the key just read, the
                // current centre and the service URL.
                if (Common.CoreStandard.Helpers.Settings.IsSecureConnection)
                {
                    loading.Title = Resources.EstablishingSecureConnection;

                    var establishConnessionResult = await ConnectionHelper.EstablishSecureConnection(keyName, CurrentCenter, Common.CoreStandard.Helpers.Settings.Url);
                }
            }
            else
            {
                // On failure, the stored key name is blanked and the signature manager's key is
                // reset, so no earlier key stays active.
                PrivateKeyName = string.Empty;
                SignatureManager.ResetPrivateKey();
                string additionMessage = null;

                if (Common.CoreStandard.Helpers.Settings.IsSecureConnection)
                {
                    // Closes the secure session on the local web-service port and adds a
                    // broken-connection message to the alert.
                    SignatureManager.SecurityDisconnect(Common.CoreStandard.Helpers.Settings.WebServiceURL.LocalPort);
                    additionMessage = Resources.SecureConnectionIsBroken;
                }
                
                UserDialogs.Instance.Alert(readedResult.Error, additionMessage);
            }

            loading.Hide();

            return readedResult.Success;
        }

        /// <summary>
        /// C# runs these initializers before the constructor body, so every instance reads each
        /// store value once, at creation.
        /// </summary>
        private HardwareKey _hardwareKey = EUSettings.HardwareKey;

        private bool _useHardwareKey = EUSettings.UseHardwareKey;
        private bool _isOfflineMode = EUSettings.IsOfflineMode;
        private bool _isLoggingEnabled = Common.CoreStandard.Helpers.Settings.IsLoggingEnabled;

        /// <summary>
        /// The deposit-sign button starts in its login state; neither value is persisted.
        /// </summary>
        private string _depositSignAccountButtonText = Common.CoreStandard.Properties.Resources.LoginDepositSignAccount;
        private bool _isDepositSignLoginButton = true;
        private bool _isTabbedView = Helpers.Settings.IsTabbedView;
        
        public bool IsTabbedView
        {
            get => _isTabbedView;
            set
            {
                SetPropertyChanged(ref _isTabbedView, value);
                
                global::SmartManager.Helpers.Settings.IsTabbedView = value;
            }
        }
    }
}
