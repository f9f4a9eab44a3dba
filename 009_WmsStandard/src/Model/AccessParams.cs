namespace WmsStandard.Model
{
    /// <summary>
    /// Access flags for a process item, as received from the server; all default to false when
    /// absent.
    /// </summary>
    public class AccessParams
    {
        public bool CanAdd { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }
        public bool CanAddAttachment { get; set; }
        public bool CanViewAttachment { get; set; }
        public bool HasMultiChoice { get; set; }
        public bool CheckMultiMethodAccess { get; set; }
        public bool DefaultMultiChoiceEnableState { get; set; }
        public bool CheckValid { get; set; }
        public bool OpticalCharacterRecognition { get; set; }
        public string MenuAccess { get; set; }

        // A type whose MenuAccess has this value is listed in the white (iOS) menu.
        public const string WHITE_MENU_ACCESS_VALUE = "WHITE";
    }
}
