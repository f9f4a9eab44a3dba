using System;
using System.Threading.Tasks;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using SmartManager.Helpers;
using SmartManager.Model;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    #region Модель представления вложения
    /// <summary>
    /// Класс представляющий модель представления вложения
    /// </summary>
    public class AttachmentViewModel : BaseViewModel
    {
        private long _id;
        private int _ndor;
        private string _fileName;
        private string _tempName;
        private string _user;
        private DateTime _dateAdd;
        private bool _isMy;
        private string _fileExt;
        private int _fileSize;
        private string _comm;
        private bool _isSign;
        private bool _isRelated;
        private string _localFilePath;
        private bool _hasPdf;
        private string _localPdfFilePath;
        private string _docImageName;
        private string _date;
        private string _version;
        private string _comment;
        private Color _backgroundColor;
        private FontAttributes _textAttribute;
        private bool _isLoading;
        private int _businessObjectKey;
        private string _businessObjectDefinitionCode;
        private int _businessObjectKeyType;
        private string _type;

        /// <summary>
        /// Идентификатор
        /// </summary>
        public long Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }

        /// <summary>
        /// Ндр
        /// </summary>
        public int Ndor
        {
            get => _ndor;
            set => SetPropertyChanged(ref _ndor, value);
        }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set => SetPropertyChanged(ref _fileName, value);
        }

        /// <summary>
        /// Имя файла хранимого на сервере
        /// </summary>
        public string TempName
        {
            get => _tempName;
            set => SetPropertyChanged(ref _tempName, value);
        }

        /// <summary>
        /// Имя пользователя загрузившего файл
        /// </summary>
        public string User
        {
            get => _user;
            set => SetPropertyChanged(ref _user, value);
        }

        /// <summary>
        /// Дата и время добавления файла
        /// </summary>
        public DateTime DateAdd
        {
            get => _dateAdd;
            set => SetPropertyChanged(ref _dateAdd, value);
        }

        public DateTimeOffset DateAddOffset { get; set; }
        
        /// <summary>
        /// Флаг является ли пользователь авторм файла
        /// </summary>
        public bool IsMy
        {
            get => _isMy;
            set => SetPropertyChanged(ref _isMy, value);
        }

        /// <summary>
        /// Расширение файла
        /// </summary>
        public string FileExt
        {
            get => _fileExt;
            // Null is stored as empty so getDocImage can call ToUpper without a null check.
            set => SetPropertyChanged(ref _fileExt, value ?? string.Empty);
        }

        /// <summary>
        /// Размер файла в байтах
        /// </summary>
        public int FileSize
        {
            get => _fileSize;
            set => SetPropertyChanged(ref _fileSize, value);
        }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comm
        {
            get => _comm;
            set => SetPropertyChanged(ref _comm, value);
        }

        /// <summary>
        /// Флаг файл согсан ЭЦП
        /// </summary>
        public bool IsSign
        {
            get => _isSign;
            set => SetPropertyChanged(ref _isSign, value);
        }

        /// <summary>
        /// Флаг содержит ли файл НСЗУ
        /// </summary>
        public bool IsRelated
        {
            get => _isRelated;
            set => SetPropertyChanged(ref _isRelated, value);
        }

        /// <summary>
        /// Путь локального файла
        /// </summary>
        public string LocalFilePath
        {
            get => _localFilePath;
            set => SetPropertyChanged(ref _localFilePath, value);
        }

        /// <summary>
        /// Флаг есть ли PDF версия файла
        /// </summary>
        public bool HasPdf
        {
            get => _hasPdf;
            set => SetPropertyChanged(ref _hasPdf, value);
        }

        /// <summary>
        /// Путь локального PDF файла
        /// </summary>
        public string LocalPdfFilePath
        {
            get => _localPdfFilePath;
            set => SetPropertyChanged(ref _localPdfFilePath, value);
        }

        /// <summary>
        /// Иконка типа файла
        /// </summary>
        public string DocImageName
        {
            // An explicitly set icon wins; otherwise it is worked out from the extension on each
            // read.
            get
            {
                if (!string.IsNullOrEmpty(_docImageName))
                {
                    return _docImageName;
                }
                return getDocImage();
            }
            set => SetPropertyChanged(ref _docImageName, value);
        }

        /// <summary>
        /// Определяет иконку типа файла
        /// </summary>
        /// <returns><see cref="string" />></returns>
        private string getDocImage()
        {
            // Without an extension no icon is shown, even while loading.
            if (string.IsNullOrEmpty(FileExt)) {return string.Empty;}
            // While loading, a generic icon replaces the type icon; IsLoading reassigns
            // DocImageName so bindings refresh.
            if (IsLoading) {return "file.png";}
            string image;
            // The extension is compared without the dot and case-insensitively, e.g. "docx" gives
            // word.png; unknown ones give document.png.
            switch (FileExt.ToUpper())
            {
                case "DOC":
                case "DOCX":
                    image = "word.png";
                    break;
                case "JPG":
                case "JPEG":
                case "PNG":
                    image = "image.png";
                    break;
                case "PDF":
                    image = "pdf.png";
                    break;
                case "PPT":
                case "PPTX":
                    image = "ppt.png";
                    break;
                case "XLS":
                case "XLSX":
                    image = "xls.png";
                    break;
                case "ZIP":
                case "RAR":
                    image = "zip.png";
                    break;
                default:
                    image = "document.png";
                    break;
            }
            return image;
        }

        /// <summary>
        /// Иконка цм/нсзу
        /// </summary>
        public string AdditionalImageName
        {
            get
            {
                string image = "";
                // Signing takes priority: a file that is both signed and related shows only
                // award.png; neither gives an empty name.
                if (IsSign)
                {
                    image = "award.png";
                }
                else if (IsRelated) {image = "related.png";}
                return image;
            }
        }

        /// <summary>
        /// Получить строку деталей для печатный форм
        /// </summary>
        /// <returns><see cref="string"/></returns>
        public string SuccessDetails => $"{this.Date} {this.Comment}";

        /// <summary>
        /// Получить строку деталей для печатный форм
        /// </summary>
        /// <returns><see cref="string"/></returns>
        public string FailDetails => "<font color=\"red\">" +
                                              "Не узгоджено. " +
                                              "</font>" + Date + "(Версія 1)<br>" +
                                              "Коментар: " + Comment;

        /// <summary>
        /// Дата в этом виде для печатный форм
        /// </summary>
        public string Date
        {
            get => _date;
            set => SetPropertyChanged(ref _date, value);
        }

        /// <summary>
        /// Версия
        /// </summary>
        public string Version
        {
            get => _version;
            set => SetPropertyChanged(ref _version, value);
        }

        /// <summary>
        /// Коментарий
        /// </summary>
        public string Comment
        {
            get => _comment;
            set => SetPropertyChanged(ref _comment, value);
        }

        /// <summary>
        /// Цвет Стилей для печатный форм
        /// </summary>
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetPropertyChanged(ref _backgroundColor, value);
        }

        /// <summary>
        /// Свойство для реализации жирного или обычного шрифта в моделях представления вложения
        /// </summary>
        public FontAttributes TextAttribute { 
            get => _textAttribute;
            set => SetPropertyChanged(ref _textAttribute, value);
        }

        /// <summary>
        /// Флаг находится ли Вложение на этапе сохранения/загрузки
        /// </summary>
        public bool IsLoading {
            get => _isLoading;
            // The icon is recomputed after the flag changes so the loading icon appears and
            // disappears with it.
            set
            {
                SetPropertyChanged(ref _isLoading, value);
                DocImageName = getDocImage();
            }
        }

        /// <summary>
        /// Ключ бизнес объекта, к которому прикреплен документ
        /// </summary>
        public int BusinessObjectKey
        {
            get => _businessObjectKey;
            set => SetPropertyChanged(ref _businessObjectKey, value);
        }

        /// <summary>
        /// Код бизнес объекта, к которому прикреплен документ
        /// </summary>
        public string BusinessObjectDefinitionCode
        {
            get => _businessObjectDefinitionCode;
            set => SetPropertyChanged(ref _businessObjectDefinitionCode, value);
        }

        /// <summary>
        /// Тип ключа бизнес объекта, к которому прикреплен документ
        /// </summary>
        public int BusinessObjectKeyType
        {
            get => _businessObjectKeyType;
            set => SetPropertyChanged(ref _businessObjectKeyType, value);
        }

        /// <summary>
        /// Тип документа
        /// </summary>
        public string Type
        {
            get => _type;
            set => SetPropertyChanged(ref _type, value);
        }



        /// <summary>
        /// Every instance starts with the unselected style and an icon from the current extension,
        /// which is still empty at this point.
        /// </summary>
        public AttachmentViewModel()
        {
            SetStyle(false);
            DocImageName = getDocImage();
        }

        /// <summary>
        /// Chains to the default constructor so the style is set before the fields are copied;
        /// DateAddOffset is copied here but not back in ToAttachment.
        /// </summary>
        public AttachmentViewModel(Attachment attachment) : this()
        {
            Id = attachment.Id;
            Ndor = attachment.Ndor;
            FileName = attachment.FileName;
            TempName = attachment.TempName;
            User = attachment.User;
            DateAdd = attachment.DateAdd;
            DateAddOffset = attachment.DateAddOffset;
            IsMy = attachment.IsMy;
            FileExt = attachment.FileExt;
            FileSize = attachment.FileSize;
            IsSign = attachment.IsSign;
            IsRelated = attachment.IsRelated;
            BusinessObjectKey = attachment.BusinessObjectKey;
            BusinessObjectDefinitionCode = attachment.BusinessObjectDefinitionCode;
            BusinessObjectKeyType = attachment.BusinessObjectKeyType;
            Type = attachment.Type;
        }

        /// <summary>
        /// Метод стилизации фона и текста
        /// </summary>
        /// <param name="isSelected"></param>
        public void SetStyle(bool isSelected)
        {
            if (isSelected)
            {
                // Устанавливает для фона выделенного документа серый цвет
                BackgroundColor = Color.FromHex("#DDDDDD");
                // Устанавливает для тектста выделенного документа жирность Bold
                TextAttribute = FontAttributes.Bold;
            }
            else
            {
                // Устанавливает для фона не выделенного документа светло-серый цвет
                BackgroundColor = Color.FromHex("#F6F7F8");
                // Устанавливает для текста не выделенного документа обычное начертание
                TextAttribute = FontAttributes.None;
            }
        }

        /// <summary>
        /// Загрузить локальный документ на сервер без создания ощущения блокировки интерфейса
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task UploadFileOnServer()
        {
            // Busy is disposed even when reading or uploading fails; TempName changes only after a
            // successful upload.
            using(new Busy(this))
            {
                var fileName = FileName;
                var fileData = await FileHelper.GetFileData(LocalFilePath);
                var tempName = await FileUploaderPCL.UploadFile(fileName, fileData);
                TempName = tempName;
            }
        }

        /// <summary>
        /// Преобразовывает модель представления вложения в модель вложения
        /// </summary>
        /// <returns><see cref="Model.Attachment" /></returns>
        public Model.Attachment ToAttachment()
        {
            // Local file paths, PDF state, comment and display fields are not carried into the
            // model.
            return new Model.Attachment
            {
                Id = Id,
                Ndor = Ndor,
                FileName = FileName,
                TempName = TempName,
                User = User,
                DateAdd = DateAdd,
                IsMy = IsMy,
                FileExt = FileExt,
                FileSize = FileSize,
                IsSign = IsSign,
                IsRelated = IsRelated,
                BusinessObjectDefinitionCode = BusinessObjectDefinitionCode,
                BusinessObjectKey = BusinessObjectKey,
                BusinessObjectKeyType = BusinessObjectKeyType,
                Type = Type
            };
        }
    }
    #endregion
}
