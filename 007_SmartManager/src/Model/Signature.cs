/*
 * Holds one signature record as read from JSON. It is not a Realm object, so it is only held in
 * memory. Besides the signature text and comment, it stores who added and who signed it, the
 * signer's post, organization and city, and key details. It also holds the verification result.
 */
using System;
using Newtonsoft.Json;

namespace SmartManager.Model
{
    public class Signature
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        /// <summary>
        /// The signature content is kept as a string without further parsing.
        /// </summary>
        [JsonProperty("SIGNATURE")]
        public string Sign { get; set; }

        [JsonProperty("COMM")]
        public string Comment { get; set; }

        [JsonProperty("USERADD")]
        public string UserAdd { get; set; }

        /// <summary>
        /// DateAdd and DateSign are parsed as DateTime, but VerificationDate is left as a string.
        /// </summary>
        [JsonProperty("DATEADD")]
        public DateTime DateAdd { get; set; }

        /// <summary>
        /// Unlike the upper-case keys around it, this JSON key uses mixed case.
        /// </summary>
        [JsonProperty("CheckSignatureOperatively")]
        public bool CheckOperatively { get; set; }

        [JsonProperty("SIGNDATE")]
        public DateTime DateSign { get; set; }

        [JsonProperty("FIO")]
        public string UserSign { get; set; }

        [JsonProperty("EMAIL")]
        public string Email { get; set; }

        [JsonProperty("POST")]
        public string Post { get; set; }

        [JsonProperty("ORGANIZATION")]
        public string Organization { get; set; }

        [JsonProperty("CITY")]
        public string City { get; set; }

        [JsonProperty("ORGANIZATIONSTATECODE")]
        public string OrganizationStateCode { get; set; }

        [JsonProperty("USERSTATECODE")]
        public string UserStateCode { get; set; }

        [JsonProperty("KEYCENTER")]
        public string KeyCertificationCenter { get; set; }

        [JsonProperty("KEYNUMBER")]
        public string KeyNumber { get; set; }

        /// <summary>
        /// The verification status is kept as text, not as a flag.
        /// </summary>
        [JsonProperty("VERIFICATION")]
        public string VerificationStatus { get; set; }

        [JsonProperty("VERIFICATIONDATE")]
        public string VerificationDate { get; set; }
    }
}
