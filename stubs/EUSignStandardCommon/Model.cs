// Stand-in for the signature library's model and result types.
using System;
using EUSignStandardCommon.Model;

namespace EUSignStandardCommon.Model
{
    /// <summary>A certification centre, as listed in CAs.json; Names[0] is the one shown, any of them may be a certificate's issuer CN.</summary>
    public class KCC
    {
        public string[] Names { get; set; }
        public bool IsTest { get; set; }
    }

    /// <summary>The mobile ID operators. SmartManager's settings name them ASOperator, KSOperator, VFOperator (and Kyivstar), the sign-in page lifecell,
    /// kyivstar, vodafone: each operator is one value (the number the server stand-in's data.json stores) under both names; Enum.GetName gives the first.</summary>
    public enum Operators { lifecell = 4, kyivstar, vodafone, ASOperator = lifecell, KSOperator = kyivstar, VFOperator = vodafone, Kyivstar = kyivstar }

    public class MobileID
    {
        public MobileID(Operators operatorCode, string operatorName)
        {
            OperatorCode = operatorCode;
            OperatorName = operatorName;
        }

        public Operators OperatorCode { get; }
        public string OperatorName { get; }
    }

    public class SignatureInfo
    {
        public DateTime DateSign { get; set; }
        public string UserSign { get; set; }
        public string Email { get; set; }
        public string Post { get; set; }
        public string Organization { get; set; }
        public string City { get; set; }
        public string OrganizationStateCode { get; set; }
        public string UserStateCode { get; set; }
        public string KeyCertificationCenter { get; set; }
        public string KeyNumber { get; set; }
    }

    public class KeyBase
    {
        public string Name { get; set; }
    }

    public class PrivateKey : KeyBase
    {
        public byte[] KeyData { get; set; }
    }

    public class HardwareKey : KeyBase { }
}

namespace EUSignStandardCommon
{
    public class OperationResult
    {
        public OperationResult() { }
        public OperationResult(string error) => Error = error;
        public bool Success { get; set; }
        public string Error { get; set; }
    }

    public class SignatureResult : OperationResult
    {
        public SignatureResult() { }
        public SignatureResult(string error) : base(error) { }

        public SignatureResult(string signature, SignatureInfo info)
        {
            Success = true;
            Signature = signature;
            Info = info;
        }

        public string Signature { get; set; }
        public SignatureInfo Info { get; set; }
    }

    public class GetPrivateKeyInfoResult : OperationResult
    {
        /// <summary>"+" and then key=value lines (issuer, issuerCN, serial, subjOrg, ...), joined with CRLF.</summary>
        public string PrivateKeyInfo { get; set; }
    }

    public class SecurityConnectResult : OperationResult
    {
        public int LocalPort { get; set; }
    }
}
