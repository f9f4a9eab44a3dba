/*
 * Builds a new case from a form: a title, an optional date range, participants, a folder and file
 * attachments, all kept on the page's AddCaseViewModel. Each attachment is added to
 * ViewModel.Attachments at once with IsLoading set, then uploaded, and can later be previewed or
 * removed by tapping it. The Create button checks the title, runs ViewModel.AddCase behind a
 * loading indicator and raises OnCaseAdded on success. Participant and folder choice push child
 * pages, and the handlers subscribed before navigation copy each result back into the view model.
 */
using System;
using System.IO;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;
using MimeTypes;
using Newtonsoft.Json;
using Plugin.CustomFilePicker.Abstractions;
using Plugin.FilePicker;
using SmartManager.Helpers;
using AttachmentHelper = SmartManager.Helpers.AttachmentHelper;
using SmartManager.Properties;
using SmartManager.ViewModel;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Plugin.Media.Abstractions;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddCasePage : AddCasePageXaml
	{
        /// <summary>
        /// Raised only when AddCase reports success, and it carries the same view model with IsNew
        /// already set to true.
        /// </summary>
        public event EventHandler<CaseEventArgs> OnCaseAdded;

        public AddCasePage()
		{
            InitializeComponent();

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            On<iOS>().SetUseSafeArea(true);
            Title = Properties.Resources.NewCase;

            // The Create button is wired to onAddTapped, so the case is submitted only from that
            // button.
            AddDoneButton(Properties.Resources.Create, null, onAddTapped);
        }

        protected override void OnLoaded() {
            base.OnLoaded();
            nameEditor.Focus();
        }

        async void onAddTapped(object sender, EventArgs args)
        {
            // A null or empty title stops the submit before any server call, but a title of only
            // spaces passes this check.
            if (string.IsNullOrEmpty(nameEditor.Text))
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.SpecifyCaseTitle, ToastPosition.Bottom);
                return;
            }

            // The awaited result is used as a success flag: true raises OnCaseAdded, and false
            // shows an error toast.
            var result = await ViewModel.AddCase().ExecuteWithLoading(Properties.Resources.AddingCase);
            if (result)
            {
                // IsNew is set before the event fires, so subscribers already see the case marked
                // as new.
                ViewModel.IsNew = true;
                OnCaseAdded?.Invoke(this, new CaseEventArgs(ViewModel));
            }
            else {
                ApplicationBase.Current.ShowToast(Properties.Resources.ErrorWhileAddingCase, ToastPosition.Bottom);
            }
        }

        void onChooseDateFromClick(object sender, EventArgs e)
        {
            onChooseDate(ViewModel.DateFrom, dateTimeFromPicker);
        }

        void onChooseDateToClick(object sender, EventArgs e)
        {
            onChooseDate(ViewModel.DateTo, dateTimeToPicker);
        }

        /// <summary>
        /// One handler toggles the picker: if it is closed, it opens on the given date; if it is
        /// open, it closes without changing any date.
        /// </summary>
        void onChooseDate(DateTime date, DateTimePickerView dateTimePicker)
        {
            if (!dateTimePicker.IsOpen)
            {
                // DateTime.MinValue stands for a date not yet chosen, so for example a DateFrom
                // that was never set opens the picker on the current date and time.
                var dateToSelect = date == DateTime.MinValue ? DateTime.Now : date;
                dateTimePicker.Date = dateToSelect;
                dateTimePicker.IsOpen = true;
            }
            else {
                dateTimePicker.IsOpen = false;
            }
        }

        void onDateFromSelected(object sender, DateSelectedEventArgs e) {
            // The picked date goes straight into the view model; nothing here checks that DateFrom
            // comes before DateTo.
            ViewModel.DateFrom = e.Date;
        }

        void onDateToSelected(object sender, DateSelectedEventArgs e)
        {
            ViewModel.DateTo = e.Date;
        }

        async void onAddImageClicked(object sender, EventArgs e)
        {
            // The picker may return null when the user cancels, and attachMediaFile returns early
            // in that case.
            var mediaFile = await AttachmentHelper.PickMediaFileAsync(this);
            attachMediaFile(mediaFile);
        }

        async void attachMediaFile(Plugin.Media.Abstractions.MediaFile mediaFile) {
            if (string.IsNullOrEmpty(mediaFile?.Path)) {
                return;
            }

            // The extension is stored without its dot, so "photo.jpg" gives "jpg", which
            // onAttachmentTapped later uses to choose a viewer.
            var attachmentViewModel = new AttachmentViewModel()
            {
                FileExt = Path.GetExtension(mediaFile.Path).Replace(".", string.Empty),
                FileName = Path.GetFileName(mediaFile.Path),
                LocalFilePath = mediaFile.Path,
                IsLoading = true
            };

            // The attachment is listed before the upload so the row can show its loading state;
            // IsLoading is cleared only after UploadFileOnServer completes.
            ViewModel.Attachments.Add(attachmentViewModel);

            await attachmentViewModel.UploadFileOnServer();
            attachmentViewModel.IsLoading = false;
        }

        async void onAddContentClicked(object sender, EventArgs e)
        {
            var fileData = await AttachmentHelper.PickFileAsync();
            if (fileData == null)
            {
                return;
            }

            var fileName = fileData.FileName;
            var bytes = fileData.DataArray;

            // The picked bytes are written to a temp file so this attachment has a local path,
            // like media attachments, for upload and preview.
            var tempFolderPath = await DependencyService.Get <IFileSystemHelper>().GetTempFolderPath();
            var path = await Common.CoreStandard.Helpers.FileHelper.Create(fileName, bytes, tempFolderPath);

            // Name and extension come from the path that FileHelper.Create returns, not from the
            // picked file name.
            var attachmentViewModel = new AttachmentViewModel()
            {
                FileExt = Path.GetExtension(path).Replace(".", string.Empty),
                FileName = Path.GetFileName(path),
                LocalFilePath = path,
                IsLoading = true
            };

            ViewModel.Attachments.Add(attachmentViewModel);

            await attachmentViewModel.UploadFileOnServer();
            attachmentViewModel.IsLoading = false;
        }

        async void onAttachmentTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData == null)
            {
                return;
            }

            var attachment = (AttachmentViewModel)e.ItemData;
            var overlook = Properties.Resources.Review;
            var delete = Properties.Resources.Delete;
            // Cancel returns the cancel text or null, and neither value matches an option, so
            // nothing happens.
            var action = await DisplayActionSheet(Properties.Resources.Attachment, Properties.Resources.Cancel, null, overlook, delete);

            if (action == overlook)
            {
                // ToUpper makes the match case-insensitive, so "jpeg" maps to "JPEG". Images open
                // in the image viewer, PDFs open in the PDF viewer, and any other type goes to the
                // file picker's OpenFile as JSON.
                switch (attachment.FileExt.ToUpper())
                {
                    case "JPG":
                    case "JPEG":
                    case "PNG":
                        var imageViewerPage = new ImageViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);
                        await Navigation.PushModalAsync(imageViewerPage.WithinNavigationPage(false));
                        break;
                    case "PDF":
                        var pdfViewerPage = new PdfViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);
                        await Navigation.PushModalAsync(pdfViewerPage.WithinNavigationPage(false));
                        break;
                    default:
                        var dic = new System.Collections.Generic.Dictionary<string, string>();
                        dic.Add("FILEPATH", attachment.LocalFilePath);
                        dic.Add("FILENAME", attachment.FileName);
                        CrossFilePicker.Current.OpenFile(JsonConvert.SerializeObject(dic));
                        break;
                }
            }
            else if (action == delete)
            {
                // This removes the attachment only from the view model's list; this handler makes
                // no server call.
                ViewModel.Attachments.Remove(attachment);
            }
        }


        private void onParticipantsTapped(object sender, EventArgs e)
        {
            // Both the tap gesture and the button click open the same participant chooser.
            chooseParticipants();
        }

        void onParticipantClicked(object sender, EventArgs e)
        {
            chooseParticipants();
        }

        async void chooseParticipants()
        {
            // The current Participants list is passed in so the chooser starts with those users
            // already selected.
            var modifiedUserPage = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.Participants, Properties.Resources.SpecifyParticipants, Properties.Resources.ParticipantEllipsis);
            modifiedUserPage.OnUsersChoosed += (object o, UsersChooseEventArgs args) =>
            {
                // A null selection keeps the previous participants.
                if (args.SelectedItems != null)
                {
                    ViewModel.Participants = args.SelectedItems;
                }
            };

            await Navigation.PushAsync(modifiedUserPage);
        }

        async void chooseFolderTapped(object sender, EventArgs e)
        {
            // The current folder is passed in as the starting choice; a null selection leaves
            // ViewModel.Folder unchanged.
            var caseFolderPage = new ChooseCaseFolderPage(ViewModel.Folder);
            caseFolderPage.OnFolderChoosed += (object o, CaseFolderChooseEventArgs args) =>
            {
                if (args.SelectedFolder != null)
                {
                    ViewModel.Folder = args.SelectedFolder;
                }
            };

            await Navigation.PushAsync(caseFolderPage);
        }
    }

    /// <summary>
    /// Closes the generic BaseContentPage over AddCaseViewModel, which gives AddCasePage its typed
    /// ViewModel property through a non-generic base class.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AddCasePageXaml : BaseContentPage<AddCaseViewModel>
    {
       
    }
}
