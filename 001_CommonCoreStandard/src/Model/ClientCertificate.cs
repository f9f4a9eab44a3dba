namespace Common.CoreStandard.Model
{
    /// <summary>
    /// A client certificate (Base64 file contents and password) bound to one service address.
    /// </summary>
    public class ClientCertificate
    {
        public string FileName { get; set; }
        public string RawData { get; set; }
        public string PassPhrase { get; set; }
        public string ServerUrl { get; set; }
    }
}
