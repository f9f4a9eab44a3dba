/*
 * Wraps one attachment record for display. The constructor copies its fields and picks an icon
 * file name from the extension. OpenCommand later loads the file through OriginalRepository, using
 * the stored key value, Ndor and TableName, while a loading indicator is shown. It then hands the
 * result to AttachmentHelper.Open.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using System;
using WmsStandard.Repository;
using WmsStandard.Resources;
using Xamarin.Forms;

namespace WmsStandard.ViewModel
{
    public class AttachmentViewModel : BaseViewModel
    {
        private Command _openCommand;

        /// <summary>
        /// The command is created on first access and cached. It reads TableName when it runs, not
        /// when it is created, so a later change to TableName alters which table is loaded.
        /// </summary>
        public Command OpenCommand => _openCommand ?? (_openCommand = new Command(() => openAttachment(TableName)));

        public int Ndor { get; set; }

        public string FileName { get; set; }

        public string User { get; set; }

        public DateTime DateTimeAdd { get; set; }

        public bool IsMy { get; set; }

        public string FileExtension { get; set; }

        public string TableName { get; set; }

        public string Icon { get; set; }


        /// <summary>
        /// Used only when opening, passed to the repository together with Ndor and the table name.
        /// </summary>
        private readonly string _keyValue;

        public AttachmentViewModel(WmsStandard.Model.Attachment attachment, string keyValue, string tableName)
        {
            _keyValue = keyValue;
            TableName = tableName;
            Ndor = attachment.Ndor;
            FileName = attachment.FileName;
            User = attachment.User;
            DateTimeAdd = attachment.DateTimeAdd;
            IsMy = attachment.IsMy;
            FileExtension = attachment.FileExt;

            // Upper-casing makes the match case-insensitive, so "Jpg" becomes "JPG" and gets
            // image.png. Any extension not listed gets document.png.
            switch (FileExtension.ToUpper())
            {
                case "DOC":
                case "DOCX":
                    Icon = "doc.png";
                    break;
                case "JPG":
                case "JPEG":
                case "PNG":
                    Icon = "image.png";
                    break;
                case "PDF":
                    Icon = "pdf.png";
                    break;
                case "PPT":
                case "PPTX":
                    Icon = "ppt.png";
                    break;
                case "RAR":
                    Icon = "rar.png";
                    break;
                case "XLS":
                case "XLSX":
                    Icon = "xls.png";
                    break;
                case "ZIP":
                    Icon = "zip.png";
                    break;
                default:
                    Icon = "document.png";
                    break;
            }
        }

        async void openAttachment(string tableName)
        {
            // ExecuteWithLoading wraps the load with the localized loading text. The file is
            // opened only after the awaited load returns.
            var attachment = await OriginalRepository.LoadOriginal(_keyValue, Ndor, tableName)
                .ExecuteWithLoading(WmsResources.Loading);
            AttachmentHelper.Open(attachment);
        }

    }
}
