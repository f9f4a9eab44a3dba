/*
 * Wraps the server methods for attachment signatures and for signing document resolutions.
 * Attachment calls send the attachment id, and the sign and update calls also attach a fixed-key
 * map that getSignatureParams builds from a SignatureInfo. BeforeSignAttachment includes extra
 * sign parameters only from server version 2019.12. Resolution signing has a DESKTOP request, a
 * DESKTOP after-sign step, and an SM after-sign variant that returns a typed result.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using EUSignStandardCommon.Model;
using SmartManager.Model;
using SmartManager.Model.Result;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    public class SignatureRepository
    {
        public static Task<List<Signature>> GetAttachmentSignatures(long id)
        {
            return WebServiceHelper.Execute<List<Signature>>("GETATTACHMENTSIGNATURES", new { id });
        }

        public static Task<Dictionary<string, object>> BeforeSignAttachment(long id, Dictionary<string, object> signParams = null)
        {
            // signParams is dropped when it is null, when no server version is known, or when the
            // version is below 2019.12. The request then carries only the id.
            if (signParams == null ||
                string.IsNullOrEmpty(Settings.Properties.ItVersion) ||
                VersionHelper.StringToCompactedVersion(Settings.Properties.ItVersion) < VersionHelper.StringToCompactedVersion("2019.12"))
            {
                return WebServiceHelper.Execute<Dictionary<string, object>>("BEFORESIGNATTACHMENT", new { id });
            }

            return WebServiceHelper.Execute<Dictionary<string, object>>("BEFORESIGNATTACHMENT", new { id, signParams });
        }

        public static Task<string> SignAttachment(long id, string signature, SignatureInfo signatureInfo)
        {
            // New signatures are always sent with verification status +, while
            // UpdateAttachmentSignature lets the caller supply the status.
            return WebServiceHelper.Execute("SIGNATTACHMENT", new { id, signature, signParams = getSignatureParams("+", signatureInfo) });
        }

        public static Task<string> UpdateAttachmentSignature(int id, string verificationStatus, SignatureInfo signatureInfo)
        {
            return WebServiceHelper.Execute("UPDATEATTACHMENTSIGNATURE", new { id, signatureParams = getSignatureParams(verificationStatus, signatureInfo) });
        }

        public static Task<VerifyAttachmentSignatureResult> VerifyAttachmentSignature(int id)
        {
            return WebServiceHelper.Execute<VerifyAttachmentSignatureResult>("VERIFYATTACHMENTSIGNATURE", new { id });
        }

        private static Dictionary<string, object> getSignatureParams(string verificationStatus, SignatureInfo signatureInfo)
        {
            // A null signatureInfo is replaced by one with empty strings and DateTime.MinValue, so
            // the map below still has every key with empty values.
            var paramsData = signatureInfo ?? new SignatureInfo
            {
                DateSign = DateTime.MinValue,
                UserSign = string.Empty,
                Email = string.Empty,
                Post = string.Empty,
                Organization = string.Empty,
                City = string.Empty,
                OrganizationStateCode = string.Empty,
                UserStateCode = string.Empty,
                KeyCertificationCenter = string.Empty,
                KeyNumber = string.Empty
            };

            // The keys are the server's field names: UserSign is sent as FIO,
            // KeyCertificationCenter as KEYCENTER, and verificationStatus is added as
            // VERIFICATION.
            return new Dictionary<string, object> {
                { "SIGNDATE", paramsData.DateSign },
                { "FIO", paramsData.UserSign },
                { "EMAIL", paramsData.Email },
                { "POST", paramsData.Post },
                { "ORGANIZATION", paramsData.Organization },
                { "CITY", paramsData.City },
                { "ORGANIZATIONSTATECODE", paramsData.OrganizationStateCode },
                { "USERSTATECODE", paramsData.UserStateCode },
                { "KEYCENTER", paramsData.KeyCertificationCenter },
                { "KEYNUMBER", paramsData.KeyNumber },
                { "VERIFICATION", verificationStatus }
            };
        }

        public static Task<Dictionary<string, object>> SignDocumentResolution(int id)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("DESKTOP.DOCUMENT.SIGNTASKS", new { ID = id });
        }

        public static Task<string> AfterSignDocumentResolution(object documentSignResult, string signature)
        {
            return WebServiceHelper.Execute("DESKTOP.DOCUMENT.AFTERSIGNTASK", new { documentSignResult, signature });
        }

        /// <summary>
        /// Sends the same arguments as AfterSignDocumentResolution but to SM.AFTERSIGNTASK, and
        /// parses the reply as ResultBase instead of returning a raw string.
        /// </summary>
        public static Task<ResultBase> SmAfterSignDocumentResolution(object documentSignResult, string signature)
        {
            return WebServiceHelper.Execute<ResultBase>("SM.AFTERSIGNTASK", new { documentSignResult, signature });
        }
    }
}
