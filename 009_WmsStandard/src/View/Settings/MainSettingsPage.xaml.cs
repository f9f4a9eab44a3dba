/*
 * Settings page with two buttons that show the current language and photo size and open a picker
 * for each. Both button labels are built in init from values held in shared settings. A click
 * lists the view model's options on an auto-complete page. The tapped entry's key is written back
 * to the settings, and the text on that button is updated.
 */
using Xamarin.Forms;
using Wms.ViewModel;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Tools;
using System.Linq;
using System.Collections.Generic;
using WmsStandard.Resources;
using Common.CoreStandard.Helpers;
using WmsStandard.Helpers;
using Acr.UserDialogs;
using Common.CoreStandard;
using Plugin.Media.Abstractions;

namespace WmsStandard.View.SettingsPages
{
    public partial class MainSettingsPage : MainSettingsPageXaml
    {  
        public MainSettingsPage()
        {
            InitializeComponent();
            // init sets the text of the named buttons, so it must run after InitializeComponent
            // has created them.
            init();
        }
        void init()
        {
            // The stored culture key is used to look up the language's display name, so that key
            // must be one present in LanguageDictionary.
            LocalizationButton.Text = WmsResources.Language + " " + ViewModel.LanguageDictionary[Common.CoreStandard.Helpers.Settings.Culture];
            PhotoSizeButton.Text = WmsResources.PhotoSize + " " + ViewModel.PhotoSizes[WmsStandard.Helpers.Settings.PhotoSize];
        }
        private void LocalizationButton_Clicked(object sender, System.EventArgs e)
        {
            using (new Refreshing(ViewModel))
            {
                // Each entry becomes one picker row. Its value is the visible text, and the whole
                // key/value pair is kept as AssignedValue. The callback then gets both the key to
                // store and the label text.
                var languageParams = ViewModel.LanguageDictionary.Select(language => new NewAutoCompletePageParams()
                {
                    Description = language.Value,
                    AssignedValue = language
                }).ToList();

                var page = new NewAutoCompletePage(new NewAutoCompleteViewModel()
                {
                    AutoCompleteValue = new ObservableCollectionFast<NewAutoCompletePageParams>(languageParams),
                    PageTitle = WmsResources.ChooseLanguage,
                    IsScanCode = false,
                    AfterTapped = (workCenterObject) =>
                    {
                        // Any tapped object that is not a string pair is ignored. The callback
                        // returns null either way.
                        if (workCenterObject is KeyValuePair<string, string>)
                        {
                            var language = (KeyValuePair<string, string>)workCenterObject;
                            Common.CoreStandard.Helpers.Settings.Culture = language.Key;
                            LocalizationButton.Text = WmsResources.Language + " " + language.Value;
                            // Only the setting and this button's text change here. The toast asks
                            // for an app reload.
                            ApplicationBase.Current.ShowToast(WmsResources.NeedReloadApp, ToastPosition.Bottom);
                        }
                        return null;
                    }
                });
                // The push runs inside the Refreshing scope, so that object is disposed once
                // SmartPush returns, not when the picker closes.
                Navigation.SmartPush(page, true);
            }
        }
        private void PhotoSizeButton_Clicked(object sender, System.EventArgs e)
        {
            using (new Refreshing(ViewModel))
            {
                // Same pattern as the language picker, but the pairs are keyed by PhotoSize.
                var sizes = ViewModel.PhotoSizes.Select(size => new NewAutoCompletePageParams()
                {
                    Description = size.Value,
                    AssignedValue = size
                }).ToList();

                var page = new NewAutoCompletePage(new NewAutoCompleteViewModel()
                {
                    AutoCompleteValue = new ObservableCollectionFast<NewAutoCompletePageParams>(sizes),
                    PageTitle = WmsResources.PhotoSize,
                    IsScanCode = false,
                    AfterTapped = (workCenterObject) =>                    
                    {
                        if (workCenterObject is KeyValuePair<PhotoSize, string>)
                        {
                            var size = (KeyValuePair<PhotoSize, string>)workCenterObject;
                            // This stored key is the one init uses to look up PhotoSizes the next
                            // time the page is built.
                            WmsStandard.Helpers.Settings.PhotoSize = size.Key;
                            PhotoSizeButton.Text = WmsResources.PhotoSize + " " + size.Value;
                        }
                        return null;
                    }
                });
                Navigation.SmartPush(page, true);
            }
        }
    }
}
