/*
 * Fills a language picker from the view model and selects the stored culture; later user changes
 * go to the view model, followed by a reload toast.
 */
using System;
using Acr.UserDialogs;
using Common.CoreStandard.Helpers;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : SettingsPageXaml
    {
        public SettingsPage()
        {
            InitializeComponent();

            // Picker items must exist before the selected index is set.
            loadLanguageOptions();
            var language = ViewModel.LanguageDictionary[Settings.Culture];

            LanguagePicker.SelectedIndex = ViewModel.LanguageOptions.IndexOf(language);

            // Subscribing after the initial selection keeps that assignment from triggering
            // SelectNewLanguage or the toast.
            LanguagePicker.SelectedIndexChanged += (sender, arguments) =>
            {
                ViewModel.SelectNewLanguage(LanguagePicker.SelectedIndex);
                UserDialogs.Instance.Toast(BelralioResources.NeedReloadApp);
            };
        }

        /// <summary>
        /// Items are added in LanguageOptions order, so picker indices match view-model indices.
        /// </summary>
        void loadLanguageOptions()
        {
            ViewModel.LoadLanguageOptions();
            foreach (var language in ViewModel.LanguageOptions)
            {
                LanguagePicker.Items.Add(language);
            }
        }
    }

    /// <summary>
    /// Non-generic subclass that binds the page base to SettingsViewModel.
    /// </summary>
    public class SettingsPageXaml : BelralioContentPageBase<SettingsViewModel>
    {

    }
}
