/*
 * Wraps a Folder for a folder list. It copies the folder's name, code and count once at
 * construction and keeps the Folder itself. Later changes to the Folder are not reflected in these
 * properties. SetStyle switches the label between bold and plain to mark selection, and a new
 * instance starts plain.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using SmartManager.Model;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class DocFolderViewModel : BaseViewModel
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        private string _code;
        public string Code
        {
            get => _code;
            set { SetPropertyChanged(ref _code, value); }
        }

        private int _count;
        public int Count
        {
            get => _count;
            set { SetPropertyChanged(ref _count, value); }
        }

        private FontAttributes _fontAttributes;

        public FontAttributes FontAttributes
        {
            get { return _fontAttributes; }
            set { SetPropertyChanged(ref _fontAttributes, value); }
        }

        /// <summary>
        /// Keeps the source model for callers and can be set only inside this class.
        /// </summary>
        public Folder Folder
        {
            get;
            private set;
        }


        public DocFolderViewModel(Folder folder)
        {
            Folder = folder;
            Name = folder.Name;
            Code = folder.Code;
            Count = folder.Count;
            SetStyle(false);
        }

        /// <summary>
        /// true gives bold text and false gives plain text. Setting the property raises a change
        /// notice, so bound labels update.
        /// </summary>
        public void SetStyle(bool isSelected)
        {
            if (isSelected)
                FontAttributes = FontAttributes.Bold;
            else
                FontAttributes = FontAttributes.None;
        }
    }
}
