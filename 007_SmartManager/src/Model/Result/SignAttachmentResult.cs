using Common.CoreStandard.Model;
using EUSignStandardCommon;
using EUSignStandardCommon.Model;

namespace SmartManager.Model.Result
{
    /// <summary>
    /// An attachment signature; after a deposit sign it also keeps the chosen key, so the next attachment is signed with it.
    /// </summary>
    public class SignAttachmentResult : SignatureResult
    {
        public SignAttachmentResult() { }

        public SignAttachmentResult(string error) : base(error) { }

        public SignAttachmentResult(string signature, SignatureInfo info) : base(signature, info) { }

        public DepositSignKeySelectedResult DepositSignKeySelectedResult { get; set; }
    }
}
