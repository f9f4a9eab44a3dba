/*
 * Edits or creates a secure-gateway connection. The constructor loads the view model's data
 * synchronously. For an existing address, it then fills the fields and selects that address's
 * certification centre in the picker. A picked key file is stored on the view model, and the
 * connect button pops the page only when Connect reports success.
 */
using System;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using EUSignStandardCommon.Model;
using Plugin.CustomFilePicker;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// A connection through a secure gateway: its title, gateway, web-service address, certification centre and key; an
    /// address that is one opens here again.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecureConnectionPage : SecureConnectionPageXaml
    {
        public SecureConnectionPage(UrlSettingsViewModel.WebServiceURLViewModel webServiceUrl = null)
        {
            InitializeComponent();
            // The picker index is used straight as an index into KCCs, so both must list centres
            // in the same order; -1 (no selection) is skipped.
            CenterPicker.SelectedIndexChanged += (sender, args) =>
            {
                if (CenterPicker.SelectedIndex >= 0)
                    ViewModel.CertificationCenter = ViewModel.KCCs[CenterPicker.SelectedIndex];
            };
            // Blocks the constructor until loading ends, so FillData below runs on loaded data.
            AsyncHelpers.RunSync(async () => await ViewModel.OnAppearinng());
            if (webServiceUrl != null)
            {
                ViewModel.FillData(webServiceUrl);
                if (ViewModel.CertificationCenter != null && ViewModel.KCCs != null)
                    CenterPicker.SelectedIndex = ViewModel.GetCurrentCenterIndex();
            }
        }

        async void onSpecifyKeyClicked(object sender, EventArgs e)
        {
            var fileData = await CrossFilePicker.Current.PickFile();
            // Null when the picker is cancelled; the current key is kept.
            if (fileData == null)
                return;

            ViewModel.KeyName = fileData.FileName;
            // The key keeps the file's raw bytes and its name.
            ViewModel.Key = new PrivateKey { KeyData = fileData.DataArray, Name = fileData.FileName };
        }

        async void onConnectClicked(object sender, EventArgs e)
        {
            // On failure the page stays open for another try.
            if (await ViewModel.Connect())
                await Navigation.PopAsync();
        }
    }

    public class SecureConnectionPageXaml : BaseContentPage<SecureConnectionViewModel>
    {
    }
}
