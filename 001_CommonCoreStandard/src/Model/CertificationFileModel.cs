using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    /// <summary>
    /// Stored names and versions of the certification-centre list (CAs) and certificates files.
    /// </summary>
    public class CertificationFileModel
    {
        [JsonProperty("FILECAS")]
        public string FileCas { get; set; }

        [JsonProperty("FILECERT")]
        public string FileCert { get; set; }

        [JsonProperty("VERSIONCAS")]
        public string VersionCas { get; set; }

        [JsonProperty("VERSIONCERT")]
        public string VersionCert { get; set; }
    }
}
