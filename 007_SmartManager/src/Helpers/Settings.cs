/*
 * Exposes app settings as static properties backed by Xamarin.Essentials Preferences, extending a
 * base settings class. Most properties read and write a single key and return a fixed default
 * while nothing is stored. Enum values are stored as their names, and the current user, phone
 * number and mobile ID operator are stored as JSON. The phone number and operator live in
 * dictionaries keyed by UserId, so each user keeps separate values. The current user is also
 * cached in a static field after it is first resolved.
 */
namespace SmartManager.Helpers
{
    using Common.CoreStandard;
    using Common.CoreStandard.Model;
    using EUSignStandardCommon.Model;
    using Model;
    using Newtonsoft.Json;
    using Realms;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Essentials;

    public class Settings : Common.CoreStandard.Helpers.Settings
    {
        /// <summary>
        /// Shared token object used as a subscriber identity for messaging. It is the form engine's, so FormioPage ends
        /// the "FormioApproved" subscription of the task pages once it has sent the submission.
        /// </summary>
        public static object MessagingSubscriber = FormioEngineStandard.Helpers.Settings.MessagingSubscriber;

        /// <summary>
        /// ParticipantHelper tags co-executors and observers with the second and third of these
        /// role strings.
        /// </summary>
        public const string ExecutorRole = "EXECUTOR";
        public const string CoExecutorRole = "COEXECUTOR";
        public const string ObserverRole = "OBSERVER";       

        #region Keys
        /// <summary>
        /// These are the Preferences keys. Renaming one makes values stored under the old name
        /// unreachable, and its getter falls back to its default.
        /// </summary>
        private const string _currentUserKey = "KEY_DELEGATED_USER";
        /// <summary>
        /// In-memory cache behind CurrentUser; once it is filled, Preferences is not read again in
        /// this process.
        /// </summary>
        private static User _currentUser;

        private const string _currFolderKey = "CURRENTFOLDERKEY";
        private const string _currCaseFolderKey = "CURRENTCASEFOLDERKEY";
        private const string _currAnalyticsFolderKey = "CURRENTANALYTICSFOLDERKEY";
        private const string _currTaskKey = "CURRENTTASKKEY";
        private const string _currCaseKey = "CURRENTCASEKEY";
        private const string _currAnalyticsKey = "CURRENTANALYTICSKEY";

        private const string _сardsTemplateKey = "CURRENTCARDSTEMPLATEKEY";
        private const string _subtasksTemplateKey = "CURRENTSUBTASKSTEMPLATEKEY";

        private const string _isTabbedViewKey = "ISTABBEDVIEWKEY";
        private const string _isFirstStartKey = "ISFIRSTSTARTKEY";

        private const string _phoneNumberKey = "KEY_PHONE_NUMBER_DICT";
        private const string _mobileIdOperatorKey = "KEY_MOBILE_ID_OPERATOR_DICT";
        #endregion

        public static User CurrentUser
        {
            // Resolution order: the cache, then the stored JSON, then a user built from UserName
            // and UserId, with the photo name taken from the matching UserInfo in Realm (null if
            // there is none). The fallback is cached too, so later changes to UserName or UserId
            // are not reflected until the setter runs.
            get
            {
                if (_currentUser != null)
                {
                    return _currentUser;
                }

                var userString = Preferences.Get(_currentUserKey, null);

                if (!string.IsNullOrWhiteSpace(userString))
                {
                    _currentUser = JsonConvert.DeserializeObject<User>(userString);
                }

                if (_currentUser == null)
                {
                    _currentUser = new User
                    {
                        Name = UserName,
                        Id = UserId,
                        PhotoName = RealmHelper.GetInstance().All<UserInfo>().FirstOrDefault(u => u.Id == UserId)?.PhotoName,
                    };
                }

                return _currentUser;
            }

            set
            {
                // When RememberMe is false, the new value is held only in the cache and is gone
                // after a restart.
                if (RememberMe)
                {
                    Preferences.Set(_currentUserKey, JsonConvert.SerializeObject(value));
                }

                _currentUser = value;
            }
        }
        
        public static string CurrentFolder
        {
            get
            {
                // Empty until set, while the case and analytics folders below default to "0".
                return Preferences.Get(_currFolderKey, string.Empty);
            }

            set
            {
                Preferences.Set(_currFolderKey, value);
            }
        }

        public static string CurrentCaseFolder
        {
            get
            {
                return Preferences.Get(_currCaseFolderKey, "0");
            }

            set
            {
                Preferences.Set(_currCaseFolderKey, value);
            }
        }

        public static string CurrentAnalyticsFolder
        {
            get
            {
                return Preferences.Get(_currAnalyticsFolderKey, "0");
            }

            set
            {
                Preferences.Set(_currAnalyticsFolderKey, value);
            }
        }

        public static int CurrentTaskId
        {
            get
            {
                // Returns -1 until a task id has been stored; CurrentCaseId behaves the same way.
                return Preferences.Get(_currTaskKey, -1);
            }

            set
            {
                Preferences.Set(_currTaskKey, value);
            }
        }

        public static int CurrentCaseId
        {
            get
            {
                return Preferences.Get(_currCaseKey, -1);
            }

            set
            {
                Preferences.Set(_currCaseKey, value);
            }
        }

        public static string CurrentAnalyticsId
        {
            get
            {
                // Unlike the task and case ids, this id is a string, so its default is the text
                // "-1".
                return Preferences.Get(_currAnalyticsKey, "-1");
            }

            set
            {
                Preferences.Set(_currAnalyticsKey, value);
            }
        }

        public static CardsTemplate CurrentCardsTemplate
        {
            get
            {
                CardsTemplate currentCardsTemplate;
                // The setter stores the enum name, so an empty value means nothing was ever set,
                // which gives Source.
                string storedValue = Preferences.Get(_сardsTemplateKey, string.Empty);
                if (string.IsNullOrEmpty(storedValue))
                {
                    currentCardsTemplate = CardsTemplate.Source;
                }
                else
                {
                    // Parsing ignores case, so "compact" gives Compact. Unparseable text leaves
                    // default(CardsTemplate), which is Source, the first member.
                    Enum.TryParse(storedValue, true, out currentCardsTemplate);
                }

                return currentCardsTemplate;
            }

            set
            {
                Preferences.Set(_сardsTemplateKey, value.ToString());
            }
        }

        public static SubtasksTemplate CurrentSubtasksTemplate
        {
            get
            {
                SubtasksTemplate currentSubtasksTemplate;

                string storedValue = Preferences.Get(_subtasksTemplateKey, string.Empty);
                // Same scheme as the cards template: unset or unparseable text gives Complex, the
                // first member.
                if (string.IsNullOrEmpty(storedValue))
                {
                    currentSubtasksTemplate = SubtasksTemplate.Complex;
                }
                else
                {
                    Enum.TryParse(storedValue, true, out currentSubtasksTemplate);
                }

                return currentSubtasksTemplate;
            }

            set
            {
                Preferences.Set(_subtasksTemplateKey, value.ToString());
            }
        }

        public static bool IsTabbedView
        {
            get
            {
                return Preferences.Get(_isTabbedViewKey, false);
            }

            set
            {
                Preferences.Set(_isTabbedViewKey, value);
            }
        }

        public static bool IsFirstStart
        {
            get
            {
                // This computed default applies only while the key has never been written: true
                // when exactly one URL is configured and its full web service URL equals the
                // application's default URL.
                var isFirstStart = Urls.Count == 1 && Urls[0].FullWebServiceUrl == ApplicationBase.Current.DefaultUrl;
                return Preferences.Get(_isFirstStartKey, isFirstStart);
            }

            set
            {
                Preferences.Set(_isFirstStartKey, value);
            }
        }

        public const ITObject ItObject = ITObject.FenmeNix;

        public static string PhoneNumber
        {
            get
            {
                var storedValue = Preferences.Get(_phoneNumberKey, null);

                // Returns null when nothing is stored, when the current user has no entry or when
                // that entry is blank.
                if (!string.IsNullOrWhiteSpace(storedValue))
                {
                    var valuePairs = JsonConvert.DeserializeObject<Dictionary<string, string>>(storedValue);
                    if (valuePairs != null && valuePairs.TryGetValue(UserId, out var phoneNumber) && !string.IsNullOrWhiteSpace(phoneNumber))
                    {
                        return phoneNumber;
                    }
                }

                return null;
            }

            set
            {
                // The setter reads the whole dictionary, replaces only the current user's entry
                // and writes it all back. Example: stored {"7":"a"} with UserId "8" and value "b"
                // becomes {"7":"a","8":"b"}.
                var valuePairs = new Dictionary<string, string>();
                var storedValue = Preferences.Get(_phoneNumberKey, null);

                if (!string.IsNullOrWhiteSpace(storedValue))
                {
                    var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(storedValue);
                    if (values != null)
                    {
                        valuePairs = values;
                    }
                }

                valuePairs[UserId] = value;
                Preferences.Set(_phoneNumberKey, JsonConvert.SerializeObject(valuePairs));
            }
        }

        public static MobileIdOperator MobileIdOperator
        {
            get
            {
                var storedValue = Preferences.Get(_mobileIdOperatorKey, null);

                if (!string.IsNullOrWhiteSpace(storedValue))
                {
                    var valuePairs = JsonConvert.DeserializeObject<Dictionary<string, MobileIdOperator>>(storedValue);
                    if (valuePairs != null && valuePairs.TryGetValue(UserId, out var mobileIdOperator) && mobileIdOperator != null)
                    {
                        return mobileIdOperator;
                    }
                }

                // This fallback is created fresh on each read and is never saved. Its name is the
                // enum member's identifier, taken from Enum.GetName.
                return new MobileIdOperator
                {
                    OperatorCode = Operators.Kyivstar,
                    OperatorName = Enum.GetName(typeof(Operators), Operators.Kyivstar),
                };
            }

            set
            {
                // Same merge as PhoneNumber: other users' entries are kept and only this user's
                // entry is overwritten.
                var valuePairs = new Dictionary<string, MobileIdOperator>();
                var storedValue = Preferences.Get(_mobileIdOperatorKey, null);

                if (!string.IsNullOrWhiteSpace(storedValue))
                {
                    var values = JsonConvert.DeserializeObject<Dictionary<string, MobileIdOperator>>(storedValue);
                    if (values != null)
                    {
                        valuePairs = values;
                    }
                }

                valuePairs[UserId] = value;
                Preferences.Set(_mobileIdOperatorKey, JsonConvert.SerializeObject(valuePairs));
            }
        }

        /// <summary>
        /// Members are persisted by name, so renaming one turns stored values into unparseable text
        /// that falls back to the first member. Reordering the members is harmless except that it
        /// changes which member is that fallback.
        /// </summary>
        public enum CardsTemplate
        {
            Source,
            Task,
            Compact
        }

        /// <summary>
        /// The same name-based storage and first-member fallback apply to this enum.
        /// </summary>
        public enum SubtasksTemplate
        {
            Complex,
            Compact
        }

        public enum ITObject
        {
            FenmeNix,
            Master,
            IT_Enterprise,
        }
    }
}
