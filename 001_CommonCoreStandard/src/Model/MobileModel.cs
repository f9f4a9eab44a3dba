/*
 * Request and reply for signing by mobile ID. MobileModel names the data, operator and phone. The
 * reply carries the signature, with SignatureInfo giving the outcome and the signer's certificate
 * in OwnerInfo. Attributes fix upper-case JSON names everywhere except MobileOwnerInfo, whose
 * property names are themselves the names on the wire.
 */
using EUSignStandardCommon.Model;
using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    /// <summary>
    /// A mobile ID signing request: the operator signs Data (or, with SignHash, a hash) on the phone.
    /// </summary>
    public class MobileModel
    {
        [JsonProperty("DATA")]
        public string Data { get; set; }

        /// <summary>
        /// No converter is set on this property, so Newtonsoft writes the enum as its number unless
        /// the Operators type itself says otherwise.
        /// </summary>
        [JsonProperty("OPERATOR")]
        public Operators Operators { get; set; }

        [JsonProperty("PHONE")]
        public string Phone { get; set; }

        [JsonProperty("SIGNHASH")]
        public bool SignHash { get; set; }
    }

    public class MobileIDResult
    {
        [JsonProperty("SIGN")]
        public string Sign { get; set; }

        [JsonProperty("SIGNATUREINFO")]
        public MobileSignatureInfo SignatureInfo { get; set; }
    }

    public class MobileSignatureInfo
    {
        [JsonProperty("SUCCESS")]
        public bool Success { get; set; }

        [JsonProperty("FAILREASON")]
        public string FailReason { get; set; }

        /// <summary>
        /// Kept as the text received; nothing here parses it into a date.
        /// </summary>
        [JsonProperty("DATETIME")]
        public string DateTimeStr { get; set; }

        [JsonProperty("SIGNER")]
        public string Signer { get; set; }

        [JsonProperty("OWNERINFO")]
        public MobileOwnerInfo OwnerInfo { get; set; }
    }

    /// <summary>
    /// The signer's certificate fields, named as the operator reports them.
    /// </summary>
    public class MobileOwnerInfo
    {
        /// <summary>
        /// The lower-case names serialize as they stand, so renaming them to C# style changes the
        /// JSON names.
        /// </summary>
        public string issuer { get; set; }
        public string issuerCN { get; set; }
        public string serial { get; set; }
        public string subject { get; set; }
        public string subjCN { get; set; }
        public string subjOrg { get; set; }
        public string subjOrgUnit { get; set; }
        public string subjTitle { get; set; }
        public string subjState { get; set; }
        public string subjLocality { get; set; }
        public string subjFullName { get; set; }
        public string subjAddress { get; set; }
        public string subjPhone { get; set; }
        public string subjEMail { get; set; }
        public string subjDNS { get; set; }
        public string subjEDRPOUCode { get; set; }
        public string subjDRFOCode { get; set; }
    }
}
