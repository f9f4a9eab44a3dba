using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// Plain auto-properties without change notification, so a bound view does not see later edits.
    /// </summary>
    public class AttachmentTypeViewModel : BaseViewModel
    {
        #region Свойства

        /// <summary>
        /// Код в БД
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Имя типа документа
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Возможные расширения файлов для данного типа документа
        /// </summary>
        public string FileExtensions { get; set; }

        /// <summary>
        /// Код бизнес объекта, которому разрешено прикладывать файлы данного типа
        /// </summary>
        public string BusinessObjectDefinitionCode { get; set; }

        /// <summary>
        /// Ключ бизнес объекта, который указывает на конкретный объект(комп, принтер, монитор и т.д.)
        /// </summary>
        public int BusinessObjectKey { get; set; }

        #endregion

        public AttachmentTypeViewModel()
        {
        }
    }
}
