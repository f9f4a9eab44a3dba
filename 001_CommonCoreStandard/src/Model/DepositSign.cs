/*
 * Data shapes exchanged with the cloud key service. There are request models for sign-in, signing
 * and reading signatures, and replies that derive from RequestResult and so also carry its fields.
 * None of these properties have JsonProperty names, so they serialize under their C# names, unlike
 * the upper-case names of the other models; renaming one changes the name on the wire.
 */
using System;
using System.Collections.Generic;
using Common.CoreStandard.ViewModel;

namespace Common.CoreStandard.Model
{
    // Requests to and replies from the e-signature service (DepositSignHelper).
    public class DepositSignAuthModel
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string TwoFactorCode { get; set; }
    }

    public class DepositSignAuthResult : RequestResult
    {
        public string Token { get; set; }
        public List<KeyInfo> KeysInfo { get; set; }
    }

    public class DepositSignGetKeysRequestResult : RequestResult
    {
        public List<KeyInfo> KeysInfo { get; set; }
    }

    public class DepositSignModel
    {
        public string FileData { get; set; }
        public string KeyName { get; set; }
        public string Password { get; set; }
        public string TwoFactorCode { get; set; }
    }

    public class DepositSignSignatureResult : RequestResult
    {
        public string SignedData { get; set; }
    }

    public class DepositSignGetSignatureRequest
    {
        public string FileData { get; set; }
    }

    public class DepositSignGetSignatureRequestResult : RequestResult
    {
        /// <summary>
        /// Starts as an empty list, so a reply that lacks the field leaves an empty list rather
        /// than null.
        /// </summary>
        public List<SignInformation> Signs { get; set; } = new List<SignInformation>();
    }

    /// <summary>
    /// The key, password and code the user chose for signing.
    /// </summary>
    public class DepositSignKeySelectedResult : RequestResult
    {
        /// <summary>
        /// Holds the view model of the chosen key, not the KeyInfo model that the service returns.
        /// </summary>
        public KeyInfoViewModel KeyInfo { get; set; }
        public string Password { get; set; }
        public string TwoFactorCode { get; set; }
    }

    public class KeyInfo
    {
        public string KeyName { get; set; }
        public List<CertificateInformation> CertificatesInformation { get; set; }
    }

    public class CertificateInformation
    {
        public string FullName { get; set; }
        public string Org { get; set; }
        public string OrgUnit { get; set; }
        public string SubjectTitle { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }
        public string Edrpou { get; set; }
        public string Drfo { get; set; }
        public string Issuer { get; set; }
        public string IssuerCN { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so a date missing from a reply reads as DateTime.MinValue.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime ExpireDate { get; set; }
    }

    public class SignInformation : CertificateInformation
    {
        /// <summary>
        /// Adds the time of signing to the signer's certificate details.
        /// </summary>
        public DateTime SignDateTime { get; set; }
    }
}
