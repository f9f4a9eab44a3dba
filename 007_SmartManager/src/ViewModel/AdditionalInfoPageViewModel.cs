/*
 * Backs the additional-information page: header fields (caption, date, document key parts) and one
 * downloadable file. Setting HasDate also resizes the date and indent columns. LoadAttachment asks
 * the repository for the file name by the document key, downloads the file into the temp folder
 * and exposes its path, with AttachmentLoadingRunning raised while the work runs.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using SmartManager.Helpers;
using SmartManager.Repository;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class AdditionalInfoPageViewModel : BaseViewModel
    {
        private GridLength _titleDateLength;
        private GridLength _titleIndentLength;
        private string _date;
        private bool _hasDate;
        private string _caption;
        private string _arso;
        private string _keyValue;
        private string _kidCopy;
        /// <summary>
        /// Starts empty, and keeps its value when no file name comes back.
        /// </summary>
        private string _localFilePath = string.Empty;
        private bool _attachmentLoadingRunning;

        public GridLength TitleDateLength
        {
            get => _titleDateLength;
            set => SetPropertyChanged(ref _titleDateLength, value);
        }

        public GridLength TitleIndentLength
        {
            get => _titleIndentLength;
            set => SetPropertyChanged(ref _titleIndentLength, value);
        }

        public string Date
        {
            get => _date;
            set => SetPropertyChanged(ref _date, value);
        }

        public bool HasDate
        {
            get => _hasDate;
            set
            {
                SetPropertyChanged(ref _hasDate, value);
                // Example: true gives widths of 100 and 20 absolute units; false collapses both
                // columns to 0, which hides the date area.
                TitleDateLength = new GridLength(value ? 100 : 0, GridUnitType.Absolute);
                TitleIndentLength = new GridLength(value ? 20 : 0, GridUnitType.Absolute);
            }
        }

        public string Caption
        {
            get => _caption;
            set => SetPropertyChanged(ref _caption, value);
        }

        public string Arso
        {
            get => _arso;
            set => SetPropertyChanged(ref _arso, value);
        }

        public string KeyValue
        {
            get => _keyValue;
            set => SetPropertyChanged(ref _keyValue, value);
        }

        public string KidCopy
        {
            get => _kidCopy;
            set => SetPropertyChanged(ref _kidCopy, value);
        }

        public string LocalFilePath
        {
            get => _localFilePath;
            set => SetPropertyChanged(ref _localFilePath, value);
        }

        public bool AttachmentLoadingRunning
        {
            get => _attachmentLoadingRunning;
            set => SetPropertyChanged(ref _attachmentLoadingRunning, value);
        }

        public async Task LoadAttachment()
        {
            // Set before the try so that the finally below always clears it again.
            AttachmentLoadingRunning = true;

            try
            {
                string fileName = await AttachmentRepository.GetAdditionalInfoFile(Arso, KeyValue, KidCopy);
                // A null or empty name means there is no file to download.
                if (!string.IsNullOrEmpty(fileName))
                {
                    var tempFolderPath = await DependencyService.Get<Common.CoreStandard.Helpers.IFileSystemHelper>().GetTempFolderPath();
                    // GetFileUrl builds the download URL from the file name.
                    LocalFilePath = await FileDownloader.DownloadFile(tempFolderPath, fileName, fileName.GetFileUrl());
                }
            }
            finally
            {
                // Runs even if the request or the download throws, so the loading flag is always
                // cleared.
                AttachmentLoadingRunning = false;
            }
        }
    }
}
