/*
 * Backs the settings screen. The notification and sound toggles write through to Settings, turning
 * tips on clears the record of shown tips, and a fixed table maps picker positions to culture
 * codes. The constructor sets the toggle fields directly, so opening the screen writes nothing
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.ViewModel;
using Belralio.Resources;

namespace Belralio.ViewModel
{
    public class SettingsViewModel : BaseViewModel
	{
		public const string LanguageChanged = nameof(LanguageChanged);

		private bool _receiveNotifications;
		private bool _sound;
		private bool _receiveNotificationsEnabled;
		private bool _showCoachMarks;

		public List<string> LanguageOptions { get; set; }

		public bool ReceiveNotifications
		{
			get { return _receiveNotifications; }
			set
			{
				SetPropertyChanged(ref _receiveNotifications, value);
				// Written to Settings on every set, whether or not SetPropertyChanged detected a
				// change.
				Settings.SignalAboutNotifications = value;
			}
		}

		public bool Sound
		{
			get { return _sound; }
			set
			{
				SetPropertyChanged(ref _sound, value);
                Settings.Sound = value;
			}
		}

		public bool ReceiveNotificationsEnabled
		{
			get { return _receiveNotificationsEnabled; }
			set { SetPropertyChanged(ref _receiveNotificationsEnabled, value); }
		}

		public bool ShowTips
		{
			get { return _showCoachMarks; }
			set
			{
				SetPropertyChanged(ref _showCoachMarks, value);
				// Only turning tips on has an effect: the set of shown tips is emptied and a toast
				// asks for an app reload. Turning tips off changes nothing that is stored.
				if (value)
				{
					Settings.ShowedTips = new HashSet<string>();
				    UserDialogs.Instance.Toast(BelralioResources.NeedReloadApp);
				}
			}
		}

		/// <summary>
		/// LoadLanguageOptions and SelectNewLanguage both enumerate this dictionary, so a picker
		/// index maps to the key at the same position; for example, index 1 selects "uk".
		/// </summary>
		public readonly Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>
		{
			{"ru", BelralioResources.Russian},
			{"uk", BelralioResources.Ukrainian},
		    {"en", BelralioResources.English},
		};

		public string VersionText
		{
			get
			{
				var versionProvider = new VersionProvider();
				var stringBuilder = BelralioResources.Version + " " + versionProvider.VersionName;
				// With no assembly code the text is just the localized "Version" word and the
				// version name. Otherwise ". ", the localized "Assembly" word and the code are
				// appended.
				var assemblyCode = string.IsNullOrEmpty(versionProvider.AssemblyCode) ? string.Empty : ". " + BelralioResources.Assembly + " " + versionProvider.AssemblyCode;
				return stringBuilder + assemblyCode;
			}
		}

		public SettingsViewModel()
        {
            Title = BelralioResources.Settings;
            _receiveNotifications = Settings.SignalAboutNotifications;
            _sound = Settings.Sound;
            ReceiveNotificationsEnabled = Belralio.Settings.Properties.AllowNotDisturb;
            LanguageOptions = new List<string>();
		}

		public void SelectNewLanguage(int languageIndex)
		{
			Settings.Culture = LanguageDictionary.ElementAt(languageIndex).Key;
		}

		public void LoadLanguageOptions()
		{
			LanguageOptions = LanguageDictionary.Select(languageOption => languageOption.Value).ToList();
		}
	}
}
