namespace SmartManager.Model.Result
{
    /// <summary>
    /// The phone number for a mobile ID signature; when it is not set, ErrorResult says why.
    /// </summary>
    public class PhoneNumberResult
    {
        public bool IsSet { get; set; }

        public string PhoneNumber { get; set; }

        public SignAttachmentResult ErrorResult { get; set; }
    }
}
