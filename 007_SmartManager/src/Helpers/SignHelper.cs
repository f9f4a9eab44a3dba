/*
 * Signs server-side attachments electronically and uploads the signatures, using one of three back
 * ends chosen by the SignType setting: a local key library, a mobile operator signing service, or
 * the DepositSign remote key store. SignAttachment first asks SignatureRepository for
 * per-attachment parameters. The chosen back end can then report the signer's key details and
 * fetch fresh parameters. It downloads the file through getFileBytes and LoadAttachment, signs it,
 * and SignAttachment posts the result back. CheckAndSignTask runs this for a task's main
 * attachment and an optional report attachment, reusing the DepositSign key chosen for the first.
 * All back ends share one progress dialog, hiding it while prompts or modal pages are up and
 * showing it again afterwards.
 */
using SmartManager.Model.Result;
using SmartManager.Properties;
using SmartManager.Repository;
using SmartManager.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using EUSignStandardCommon;
using Common.CoreStandard.Helpers;
using Xamarin.Forms;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Repository;

namespace SmartManager.Helpers
{
    /// <summary>
    /// Every member is static; state between steps travels in parameters, result objects and the
    /// shared Settings values.
    /// </summary>
    public class SignHelper
    {
        #region Helpers


        /// <summary>
        /// Signs the attachments of task id and stores the result. It returns only the Success flag
        /// of TaskSignGet, so a failed signing still yields true when the sign data was fetched;
        /// signing errors reach the user as toasts instead.
        /// </summary>
        public static async Task<bool> CheckAndSignTask(int id)
        {
            // The returned dialog is passed down to every signer, which hides and reshows it
            // around its own prompts and pages; it is hidden here on each of the two exits.
            var loading = UserDialogs.Instance.Loading(Resources.SignatureCreating);

            var signGetResult = await TaskRepository.TaskSignGet(id);

            if (signGetResult.Success)
            {

                if (string.IsNullOrEmpty(id.ToString()))
                {
                    Common.CoreStandard.ApplicationBase.Current.ShowToast(Common.CoreStandard.Properties.Resources.NoDataForSign);
                    loading.Hide();
                    return false;
                }
                // When the task has no main attachment file name, nothing is signed or saved and
                // the method just returns the fetch result.
                if (signGetResult.AttachmentFileName != null)
                {
                    var attDoc = new AttachmentViewModel
                    {
                        Id = signGetResult.AttachmentId,
                        TempName = signGetResult.AttachmentFileName
                    };
                    // Main attachment: askPhoneNumber true lets MobileId prompt for the number,
                    // and rememberDepositSignCredentials true makes DepositSign return the key,
                    // password and code it used, for reuse on the report below.
                    var signResult = await SignAttachment(attDoc, loading, true, true);

                    if (signResult.Success && string.IsNullOrEmpty(signResult.Error) && !string.IsNullOrEmpty(signResult.Signature))
                    {
                        // The signature is stored only when the result is fully clean: success, no
                        // error text and a non-empty signature. A result that reports success but
                        // carries error text or no signature leaves AttachmentSignature unset and
                        // shows a toast.
                        signGetResult.AttachmentSignature = signResult?.Signature;
                    }
                    else
                    {
                        Common.CoreStandard.ApplicationBase.Current.ShowToast(signResult.Error, ToastPosition.Top);
                    }

                    // The report attachment is signed only when it has a positive id and a file
                    // name and the main signing succeeded. This call passes askPhoneNumber false,
                    // so MobileId uses the stored Settings.PhoneNumber. It also passes the
                    // remembered DepositSign selection so no key is picked twice; the other back
                    // ends ignore that argument.
                    if (signGetResult.ReportAttachmentId > 0 && !string.IsNullOrEmpty(signGetResult.ReportAttachmentFileName) && signResult.Success)
                    {
                        AttachmentViewModel reportAttDoc = new AttachmentViewModel
                        {
                            Id = signGetResult.ReportAttachmentId,
                            TempName = signGetResult.ReportAttachmentFileName
                        };

                        var reportSignResult = await SignAttachment(reportAttDoc, loading, false, false, signResult.DepositSignKeySelectedResult);

                        if (reportSignResult.Success && !string.IsNullOrEmpty(reportSignResult.Signature) && string.IsNullOrEmpty(reportSignResult.Error))
                        {
                            signGetResult.ReportSignature = reportSignResult.Signature;
                        }
                        else
                        {
                            Common.CoreStandard.ApplicationBase.Current.ShowToast(reportSignResult.Error, ToastPosition.Top);
                        }
                    }

                    // Saving depends only on the main attachment: a failed report signature still
                    // saves, with ReportSignature left unset. On failure, TaskSignCheck is called
                    // with the task id instead.
                    if (signResult.Success)
                    {
                        await TaskRepository.TaskSignSave(signGetResult);
                    }
                    else
                    {
                        await TaskRepository.TaskSignCheck(id);
                    }

                }
            }

            loading.Hide();
            return signGetResult.Success;
        }

        /// <summary>
        /// Downloads the attachment into the platform temp folder given by the IFileSystemHelper
        /// dependency service. TempName serves as the local file name and, through GetFileUrl, as
        /// the source of the URL. The path is written to LocalFilePath, which getFileBytes checks
        /// afterwards, and is also returned.
        /// </summary>
        public static async Task<string> LoadAttachment(AttachmentViewModel attachmentModel)
        {
            var tempFolderPath = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();

            var localFilePath = await FileDownloader.DownloadFile(tempFolderPath, attachmentModel.TempName, attachmentModel.TempName.GetFileUrl());

            attachmentModel.LocalFilePath = localFilePath;

            return localFilePath;
        }

        #endregion

        /// <summary>
        /// Signs one attachment end to end and returns Signature and Info on success or Error on
        /// failure. The optional arguments matter only to some back ends: askPhoneNumber to
        /// MobileId, and the two DepositSign arguments to DepositSign.
        /// </summary>
        public static async Task<SignAttachmentResult> SignAttachment(AttachmentViewModel attachment, IProgressDialog loading, bool askPhoneNumber = true, bool rememberDepositSignCredentials = false, DepositSignKeySelectedResult depositSignCredentials = null)
        {
            LogHelper.WriteToLog("SignAttachment", "Start", "");

            // Server parameters for this attachment. They may be null; every back end then skips
            // the key-info exchange, and getFileBytes downloads with the attachment's existing
            // TempName. Keys read later are GETKEYINFO, FILENAME, NEEDSIGN, ID, FILETYPE and PDF.
            Dictionary<string, object> attachmentParams = await SignatureRepository.BeforeSignAttachment(attachment.Id);

            #region Підпис

            SignAttachmentResult sign;

            // Any value other than DepositSign or MobileId, including an unknown one, falls to the
            // local key library branch.
            var signType = Common.CoreStandard.Helpers.Settings.SignType;

            switch (signType)
            {
                case SignType.DepositSign:

                    sign = await depositSign(attachment, attachmentParams, loading, rememberDepositSignCredentials, depositSignCredentials);

                    break;
                case SignType.MobileId:

                    sign = await signWithMobileId(attachment, attachmentParams, loading, attachment.LocalFilePath, askPhoneNumber);

                    break;

                case SignType.EUSignStandard:
                default:

                    #region SetPrivateKey

                    // GETKEYINFO set to true asks for the signer's key details before signing.
                    // Certificates are refreshed, passing whether the GlSign setting is a test
                    // one, and key info is read from the configured storage. BeforeSignAttachment
                    // is then called again with SIGNERKEYINFO, and its answer replaces the
                    // parameters used for the download. The value is unboxed as bool, so it must
                    // be stored as one.
                    if (attachmentParams != null && attachmentParams.ContainsKey("GETKEYINFO") && (bool)attachmentParams["GETKEYINFO"])
                    {
                        var certification = await CertificationUpdateHelper.UpdateCertification(GlSignHelper.IsTest(Common.CoreStandard.Helpers.Settings.GlSign));
                        var privateKeyInfoResult = await EUSignStandardCommon.SignatureManager.GetPrivateKeyInfo(loading, Common.CoreStandard.Helpers.Settings.StorageUserId, Common.CoreStandard.Helpers.Settings.ServerId, certification);

                        if (privateKeyInfoResult.Success)
                        {
                            attachmentParams = await SignatureRepository.BeforeSignAttachment(attachment.Id, new Dictionary<string, object> { { "SIGNERKEYINFO", privateKeyInfoResult.PrivateKeyInfo } });
                        }
                        else
                        {
                            return new SignAttachmentResult(privateKeyInfoResult.Error);
                        }
                    }

                    #endregion

                    // The file is downloaded and read only now, because the refreshed parameters
                    // can change the attachment id, name and type.
                    var fileBytesResult = await getFileBytes(attachment, attachmentParams);

                    if (!fileBytesResult.Success)
                    {
                        return new SignAttachmentResult(fileBytesResult.Error);
                    }

                    // Signs the raw file bytes with the key from the configured storage user and
                    // server; the library's Info travels to the upload call together with the
                    // signature.
                    var euSignResult = await EUSignStandardCommon.SignatureManager.Sign(fileBytesResult.FileBytes, loading, Common.CoreStandard.Helpers.Settings.StorageUserId, Common.CoreStandard.Helpers.Settings.ServerId);

                    if (euSignResult.Success)
                    {
                        sign = new SignAttachmentResult(euSignResult.Signature, euSignResult.Info);
                    }
                    else
                    {
                        sign = new SignAttachmentResult(euSignResult.Error);
                    }
                    break;
            }

            // Any back end failure returns here, before anything is uploaded.
            if (!sign.Success)
            {
                LogHelper.WriteToLog("SignAttachment Sign", "FAIL", "");

                return sign;
            }

            #endregion

            // Uploads the signature and signer info. The server's text reply is parsed by
            // Convert.ToBoolean: null gives false, true or false in any letter case is accepted,
            // and any other text throws FormatException.
            var signAttachmentRepositoryResultString = await SignatureRepository.SignAttachment(attachment.Id, sign.Signature, sign.Info);
            var signAttachmentRepositoryResultBool = Convert.ToBoolean(signAttachmentRepositoryResultString);
            LogHelper.WriteToLog("SignAttachment Result", signAttachmentRepositoryResultString, "");

            // A rejected upload keeps Signature and Info on the result but sets Success to false,
            // so CheckAndSignTask treats it as a failed signing.
            if (!signAttachmentRepositoryResultBool)
            {
                sign.Success = false;
                sign.Error = Resources.UploadSignatureError;
            }

            LogHelper.WriteToLog("SignAttachment", "End", "");

            return sign;
        }

        /// <summary>
        /// Makes sure the attachment file is on disk and returns its bytes. With parameters, it
        /// first overwrites the attachment's name, id, type and PDF flag from the server, changing
        /// the caller's AttachmentViewModel in place. Without parameters it keeps the existing
        /// TempName.
        /// </summary>
        private static async Task<GetFileBytesResult> getFileBytes(AttachmentViewModel attachment, Dictionary<string, object> attachmentParams)
        {
            GetFileBytesResult result = new GetFileBytesResult();

            if (attachmentParams != null)
            {
                LogHelper.WriteToLog("SignAttachment", "BeforeSignAttachment Result != NULL", "");

                string fileName = attachmentParams.ContainsKey("FILENAME") ? (string)attachmentParams["FILENAME"] : null;

                // && binds tighter than ||, so this rejects when the ID key is missing, or when
                // FILENAME is empty and NEEDSIGN is present and false. An empty name with NEEDSIGN
                // true or absent passes and becomes TempName.
                if (string.IsNullOrEmpty(fileName) && attachmentParams.ContainsKey("NEEDSIGN") && !(bool)attachmentParams["NEEDSIGN"]
                    || !attachmentParams.ContainsKey("ID"))
                {
                    LogHelper.WriteToLog("SignAttachment", "Error", Resources.CantSignAttachment);

                    result.Error = Resources.CantSignAttachment;

                    return result;
                }

                attachment.TempName = fileName;
                // ID must box a long and FILETYPE must be present as a string, since both are read
                // by direct cast without a key check; PDF is optional.
                attachment.Id = (long)attachmentParams["ID"];
                attachment.FileExt = (string)attachmentParams["FILETYPE"];

                if (attachmentParams.ContainsKey("PDF"))
                {
                    attachment.HasPdf = (bool)attachmentParams["PDF"];
                }

                await SignHelper.LoadAttachment(attachment);
            }

            // Runs when there were no parameters and no earlier download set the path, or when the
            // download above left the path empty, giving one more attempt. Without parameters, an
            // attachment that already has a LocalFilePath is not downloaded again.
            if (string.IsNullOrEmpty(attachment.LocalFilePath))
            {
                await SignHelper.LoadAttachment(attachment);
            }

            // Still no path after the extra attempt, so the file cannot be signed.
            if (string.IsNullOrEmpty(attachment.LocalFilePath))
            {
                LogHelper.WriteToLog("SignAttachment", "Error", Resources.CantSignAttachment);
                result.Error = Resources.CantSignAttachment;
                return result;
            }

            LogHelper.WriteToLog("SignAttachment FileHelper.GetFileData", "Start", "");

            // Success is set even if GetFileData returns null; the MobileId and DepositSign back
            // ends check FileBytes for null separately.
            var fileBytes = await FileHelper.GetFileData(attachment.LocalFilePath);

            LogHelper.WriteToLog("SignAttachment FileHelper.GetFileData", "End", "");

            result.Success = true;
            result.FileBytes = fileBytes;

            return result;
        }

        /// <summary>
        /// Signs through the mobile operator service in up to two service calls. An optional first
        /// call only reads the signer's certificate for GETKEYINFO; a second signs a hash of the
        /// file. It fails early when no operator is chosen in Settings or no phone number is
        /// available.
        /// </summary>
        private static async Task<SignAttachmentResult> signWithMobileId(AttachmentViewModel attachment, Dictionary<string, object> attachmentParams, IProgressDialog loading, string fileName, bool askPhoneNumber = true)
        {
            SignAttachmentResult signatureResult = new SignAttachmentResult();

            if (Settings.MobileIdOperator == null)
            {
                signatureResult.Error = Resources.NeedSpecifyOperatorInSettings;
                return signatureResult;
            }

            PhoneNumberResult phoneNumberResult;

            // With askPhoneNumber false (the report attachment), the stored Settings.PhoneNumber
            // is used without prompting and must be non-blank.
            if (askPhoneNumber)
            {
                phoneNumberResult = await setPhoneNumber(loading);
            }
            else
            {
                phoneNumberResult = new PhoneNumberResult()
                {
                    IsSet = true,
                    PhoneNumber = Settings.PhoneNumber
                };

                if (string.IsNullOrWhiteSpace(phoneNumberResult.PhoneNumber))
                {
                    phoneNumberResult.IsSet = false;
                    phoneNumberResult.ErrorResult = new SignAttachmentResult(Resources.PhoneNumberCantBeEmpty);
                }
            }

            if (!phoneNumberResult.IsSet)
            {
                return phoneNumberResult.ErrorResult;
            }

            // The first service call signs a fresh GUID string passed through ToBase64. Only the
            // certificate details in its SignatureInfo are used, to build SIGNERKEYINFO and
            // refresh the server parameters.
            if (attachmentParams != null && attachmentParams.ContainsKey("GETKEYINFO") && (bool)attachmentParams["GETKEYINFO"])
            {
                var mobileIDResult = await AltLoginRepository.MobileIDSign(new MobileModel
                {
                    Operators = Settings.MobileIdOperator.OperatorCode,
                    Phone = phoneNumberResult.PhoneNumber,
                    Data = Guid.NewGuid().ToString().ToBase64()
                });

                // A null reply is reported as a phone number problem, the same text used when
                // SignatureInfo is missing.
                if (mobileIDResult == null)
                {
                    signatureResult.Error = Resources.CheckThePhoneNumberIsCorrect;
                    return signatureResult;
                }

                var privateKeyInfoResult = getMobileIdPrivateKeyInfo(mobileIDResult);

                if (privateKeyInfoResult.Success)
                {
                    attachmentParams = await SignatureRepository.BeforeSignAttachment(attachment.Id, new Dictionary<string, object> { { "SIGNERKEYINFO", privateKeyInfoResult.PrivateKeyInfo } });
                }
                else
                {
                    return new SignAttachmentResult(privateKeyInfoResult.Error);
                }
            }

            // On success this guarantees attachment.LocalFilePath is set, and the hash below is
            // computed from that file.
            var fileBytesResult = await getFileBytes(attachment, attachmentParams);

            if (!fileBytesResult.Success)
            {
                return new SignAttachmentResult(fileBytesResult.Error);
            }

            if (fileBytesResult.FileBytes == null)
            {
                signatureResult.Error = Resources.CantAccessToSigningFile;
                return signatureResult;
            }

            // Hashes the file that getFileBytes downloaded. The operator code is passed along with
            // the file.
            var getFileHashResult = EUSignStandardCommon.SignatureManager.GetFileHash(attachment.LocalFilePath, Settings.MobileIdOperator.OperatorCode, out string fileHash);

            if (!getFileHashResult.Success)
            {
                // An empty error text from the hash call falls back to the generic file access
                // message.
                signatureResult.Error = string.IsNullOrEmpty(getFileHashResult.Error) ? Resources.CantAccessToSigningFile : getFileHashResult.Error;
                return signatureResult;
            }

            // The second call sends the file hash with SignHash set. Its Sign becomes the
            // signature that SignAttachment uploads, and its certificate details become the Info.
            var mobileIDResult2 = await AltLoginRepository.MobileIDSign(new MobileModel
            {
                Operators = Settings.MobileIdOperator.OperatorCode,
                Phone = phoneNumberResult.PhoneNumber,
                Data = fileHash,
                SignHash = true,
            });

            if (mobileIDResult2 == null)
            {
                signatureResult.Error = Resources.CheckThePhoneNumberIsCorrect;
                return signatureResult;
            }

            var signatureInfo2 = mobileIDResult2.SignatureInfo;

            // A missing SignatureInfo is reported as a phone number problem, while an unsuccessful
            // one passes the service's FailReason through.
            if (signatureInfo2 == null)
            {
                signatureResult.Error = Resources.CheckThePhoneNumberIsCorrect;
                return signatureResult;
            }

            if (!signatureInfo2.Success)
            {
                signatureResult.Error = signatureInfo2.FailReason;
                return signatureResult;
            }

            // Copies the signer's certificate fields into the library's SignatureInfo shape, so
            // SignAttachment uploads them the same way for every back end.
            var euSignSignatureInfo = new EUSignStandardCommon.Model.SignatureInfo()
            {
                DateSign = signatureInfo2.DateTimeStr.ToDateTime(),
                UserSign = signatureInfo2.Signer,
                Email = signatureInfo2.OwnerInfo.subjEMail,
                City = signatureInfo2.OwnerInfo.subjLocality,
                Organization = signatureInfo2.OwnerInfo.subjOrg,
                OrganizationStateCode = signatureInfo2.OwnerInfo.subjEDRPOUCode,
                UserStateCode = signatureInfo2.OwnerInfo.subjDRFOCode,
                KeyNumber = signatureInfo2.OwnerInfo.serial,
                KeyCertificationCenter = signatureInfo2.OwnerInfo.issuerCN,
                Post = signatureInfo2.OwnerInfo.subjTitle,
            };

            signatureResult = new SignAttachmentResult(mobileIDResult2.Sign, euSignSignatureInfo);

            return signatureResult;
        }

        /// <summary>
        /// Turns the first MobileId reply into the key info text sent as SIGNERKEYINFO. The text
        /// starts with a line holding only +, followed by one name=value line per non-empty owner
        /// field, joined with CRLF. For example, issuerCN CA1 and serial 01 with all else empty
        /// give +, issuerCN=CA1 and serial=01 on three lines. A null or failed SignatureInfo gives
        /// an unsuccessful result carrying an error.
        /// </summary>
        private static GetPrivateKeyInfoResult getMobileIdPrivateKeyInfo(MobileIDResult mobileIDResult)
        {
            var result = new GetPrivateKeyInfoResult();

            var signatureInfo = mobileIDResult.SignatureInfo;

            if (signatureInfo is null)
            {
                result.Error = Resources.CheckThePhoneNumberIsCorrect;
                return result;
            }

            if (!signatureInfo.Success)
            {
                result.Error = signatureInfo.FailReason;
                return result;
            }

            var privateKeyInfoList = new List<string>();

            // Null or empty values are skipped in the loop below, so an absent field produces no
            // line rather than a bare name=.
            var euSignOwnerInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "issuer", signatureInfo.OwnerInfo.issuer },
                { "issuerCN", signatureInfo.OwnerInfo.issuerCN },
                { "serial", signatureInfo.OwnerInfo.serial },
                { "subject", signatureInfo.OwnerInfo.subject },
                { "subjCN", signatureInfo.OwnerInfo.subjCN },
                { "subjOrg", signatureInfo.OwnerInfo.subjOrg },
                { "subjOrgUnit", signatureInfo.OwnerInfo.subjOrgUnit },
                { "subjTitle", signatureInfo.OwnerInfo.subjTitle },
                { "subjState", signatureInfo.OwnerInfo.subjState },
                { "subjLocality", signatureInfo.OwnerInfo.subjLocality },
                { "subjFullName", signatureInfo.OwnerInfo.subjFullName },
                { "subjAddress", signatureInfo.OwnerInfo.subjAddress },
                { "subjPhone", signatureInfo.OwnerInfo.subjPhone },
                { "subjEMail", signatureInfo.OwnerInfo.subjEMail },
                { "subjDNS", signatureInfo.OwnerInfo.subjDNS },
                { "subjEDRPOUCode", signatureInfo.OwnerInfo.subjEDRPOUCode },
                { "subjDRFOCode", signatureInfo.OwnerInfo.subjDRFOCode }
            };

            privateKeyInfoList.Add("+");

            foreach (var ownerInfo in euSignOwnerInfo)
            {
                if (!string.IsNullOrEmpty(ownerInfo.Value))
                {
                    privateKeyInfoList.Add($"{ownerInfo.Key}={ownerInfo.Value}");
                }
            }

            result.Success = true;
            result.PrivateKeyInfo = string.Join("\r\n", privateKeyInfoList);

            return result;
        }

        /// <summary>
        /// Prompts for the phone number, pre-filled with Settings.PhoneNumber; the entry is not
        /// written back to Settings here. The progress dialog is hidden so the prompt can be used,
        /// then shown again. Cancel gives OperationCanceled and a blank entry gives
        /// PhoneNumberCantBeEmpty, both with IsSet false.
        /// </summary>
        private static async Task<PhoneNumberResult> setPhoneNumber(IProgressDialog loading)
        {
            loading?.Hide();

            var pr = await UserDialogs.Instance.PromptAsync(new PromptConfig()
            {
                Title = Resources.EnterPhoneNumber,
                InputType = InputType.Phone,
                Placeholder = "380*********",
                Text = Settings.PhoneNumber
            });

            var phoneNumberResult = new PhoneNumberResult()
            {
                IsSet = pr.Ok,
                PhoneNumber = pr.Text
            };

            loading?.Show();

            if (!phoneNumberResult.IsSet)
            {
                phoneNumberResult.ErrorResult = new SignAttachmentResult(Resources.OperationCanceled);
            }
            else if (string.IsNullOrWhiteSpace(phoneNumberResult.PhoneNumber))
            {
                phoneNumberResult.IsSet = false;
                phoneNumberResult.ErrorResult = new SignAttachmentResult(Resources.PhoneNumberCantBeEmpty);
            }

            return phoneNumberResult;
        }

        #region DepositSign


        /// <summary>
        /// Signs through the DepositSign service. When a token from an earlier login is stored, the
        /// key list is fetched with it, and if that lists at least one key, signing goes ahead
        /// without a login. An empty token, a failed request or an empty key list falls through to
        /// the login page, which stores a new token. Both paths then pick a key, exchange key info
        /// when asked, download the file and sign.
        /// </summary>
        private static async Task<SignAttachmentResult> depositSign(AttachmentViewModel attachment, Dictionary<string, object> attachmentParams, IProgressDialog loading, bool rememberDepositSignCredentials, DepositSignKeySelectedResult depositSignCredentials)
        {
            var signatureResult = new SignAttachmentResult();
            DepositSignKeySelectedResult keySelectedRequestResult;

            if (!string.IsNullOrEmpty(Common.CoreStandard.Helpers.Settings.DepositSignToken))
            {
                var keysRequestResult = await DepositSignHelper.GetKeys();

                if (keysRequestResult.Success && keysRequestResult.KeysInfo != null && keysRequestResult.KeysInfo.Any())
                {
                    // Credentials passed in from the main attachment skip the key selection page;
                    // the fetched key list is then not used.
                    keySelectedRequestResult = depositSignCredentials ?? await selectDepositSignKey(loading, keysRequestResult.KeysInfo);

                    if (keySelectedRequestResult.Success)
                    {
                        if (attachmentParams != null && attachmentParams.ContainsKey("GETKEYINFO") && (bool)attachmentParams["GETKEYINFO"])
                        {
                            var privateKeyInfoResult = getDepositSignPrivateKeyInfo(keySelectedRequestResult);

                            if (privateKeyInfoResult.Success)
                            {
                                attachmentParams = await SignatureRepository.BeforeSignAttachment(attachment.Id, new Dictionary<string, object> { { "SIGNERKEYINFO", privateKeyInfoResult.PrivateKeyInfo } });
                            }
                            else
                            {
                                return new SignAttachmentResult(privateKeyInfoResult.Error);
                            }
                        }

                        var fileBytesResult = await getFileBytes(attachment, attachmentParams);

                        if (!fileBytesResult.Success)
                        {
                            return new SignAttachmentResult(fileBytesResult.Error);
                        }

                        if (fileBytesResult.FileBytes == null)
                        {
                            signatureResult.Error = Resources.CantAccessToSigningFile;
                            return signatureResult;
                        }

                        signatureResult = await depositSignAndGetSignatureInfo(fileBytesResult.FileBytes, keySelectedRequestResult);

                        // Attaching the selection lets CheckAndSignTask pass it to the report
                        // signing; it is attached even when signing failed.
                        if (rememberDepositSignCredentials)
                        {
                            signatureResult.DepositSignKeySelectedResult = keySelectedRequestResult;
                        }

                        return signatureResult;
                    }
                    else
                    {
                        signatureResult.Error = keySelectedRequestResult.ErrorMessage;
                        return signatureResult;
                    }
                }
            }

            // Reached with no stored token, or when the stored one yields no keys; DepositSignAuth
            // shows the login page and saves the token it returns.
            var authRequestResult = await DepositSignAuth(loading);

            if (!authRequestResult.Success)
            {
                signatureResult.Error = authRequestResult.ErrorMessage;
                return signatureResult;
            }

            // A successful login that returns no keys cannot sign.
            if (authRequestResult.KeysInfo == null || !authRequestResult.KeysInfo.Any())
            {
                signatureResult.Error = Common.CoreStandard.Properties.Resources.DepositSignFailedGetKeys;
                return signatureResult;
            }

            // From here the steps repeat the token path above, using the keys returned by the
            // login.
            keySelectedRequestResult = depositSignCredentials ?? await selectDepositSignKey(loading, authRequestResult.KeysInfo);

            if (keySelectedRequestResult.Success)
            {
                if (attachmentParams != null && attachmentParams.ContainsKey("GETKEYINFO") && (bool)attachmentParams["GETKEYINFO"])
                {
                    var privateKeyInfoResult = getDepositSignPrivateKeyInfo(keySelectedRequestResult);

                    if (privateKeyInfoResult.Success)
                    {
                        attachmentParams = await SignatureRepository.BeforeSignAttachment(attachment.Id, new Dictionary<string, object> { { "SIGNERKEYINFO", privateKeyInfoResult.PrivateKeyInfo } });
                    }
                    else
                    {
                        return new SignAttachmentResult(privateKeyInfoResult.Error);
                    }
                }

                var fileBytesResult = await getFileBytes(attachment, attachmentParams);

                if (!fileBytesResult.Success)
                {
                    return new SignAttachmentResult(fileBytesResult.Error);
                }

                if (fileBytesResult.FileBytes == null)
                {
                    signatureResult.Error = Resources.CantAccessToSigningFile;
                    return signatureResult;
                }

                signatureResult = await depositSignAndGetSignatureInfo(fileBytesResult.FileBytes, keySelectedRequestResult);

                if (rememberDepositSignCredentials)
                {
                    signatureResult.DepositSignKeySelectedResult = keySelectedRequestResult;
                }

                return signatureResult;
            }
            else
            {
                signatureResult.Error = keySelectedRequestResult.ErrorMessage;
                return signatureResult;
            }
        }

        /// <summary>
        /// Sends the file as Base64 with the chosen key name, password and two-factor code. The
        /// returned signed data then goes to GetSignatureInfo to read the signer's details.
        /// SignedData is what gets uploaded as the signature, and only the first entry of Signs is
        /// used.
        /// </summary>
        private static async Task<SignAttachmentResult> depositSignAndGetSignatureInfo(byte[] fileBytes, DepositSignKeySelectedResult keySelectedRequestResult)
        {
            var signatureResult = new SignAttachmentResult();

            var signModel = new DepositSignModel
            {
                FileData = Convert.ToBase64String(fileBytes),
                KeyName = keySelectedRequestResult.KeyInfo.KeyName,
                Password = keySelectedRequestResult.Password,
                TwoFactorCode = keySelectedRequestResult.TwoFactorCode
            };

            var depositSignSignatureResult = await DepositSignHelper.SignFile(signModel);

            if (!depositSignSignatureResult.Success)
            {
                signatureResult.Error = depositSignSignatureResult.ErrorMessage;
                return signatureResult;
            }

            var depositSignGetSignatureRequest = new DepositSignGetSignatureRequest
            {
                FileData = depositSignSignatureResult.SignedData
            };

            var depositSignGetSignatureRequestResult = await DepositSignHelper.GetSignatureInfo(depositSignGetSignatureRequest);

            if (!depositSignGetSignatureRequestResult.Success)
            {
                signatureResult.Error = depositSignGetSignatureRequestResult.ErrorMessage;
                return signatureResult;
            }

            // A reply with no signer entry is an error.
            var sign = depositSignGetSignatureRequestResult.Signs.FirstOrDefault();

            if (sign is null)
            {
                signatureResult.Error = Common.CoreStandard.Properties.Resources.DepositSignFailedGetSignInfo;
                return signatureResult;
            }

            // Maps the first signer's certificate fields onto the common SignatureInfo shape; the
            // signing time is converted to local time before upload.
            var euSignSignatureInfo = new EUSignStandardCommon.Model.SignatureInfo()
            {
                OrganizationStateCode = sign.Edrpou,
                UserStateCode = sign.Drfo,
                UserSign = sign.FullName,
                Organization = sign.Org,
                City = sign.Address,
                Email = sign.EMail,
                KeyNumber = sign.Serial,
                DateSign = sign.SignDateTime.ToLocalTime(),
                KeyCertificationCenter = sign.IssuerCN,
                Post = sign.SubjectTitle
            };

            return new SignAttachmentResult(depositSignSignatureResult.SignedData, euSignSignatureInfo);
        }

        /// <summary>
        /// Shows the key selection page and waits until it closes, returning the user's choice or a
        /// result carrying OperationCanceled. Only keys with at least one certificate are offered,
        /// and the first certificate supplies the organisation and title shown.
        /// </summary>
        private static async Task<DepositSignKeySelectedResult> selectDepositSignKey(IProgressDialog loading, List<KeyInfo> keys)
        {
            var viewModel = new DepositSignViewModel();

            foreach (var key in keys)
            {
                var firstCert = key.CertificatesInformation?.FirstOrDefault();

                if (firstCert != null)
                {
                    viewModel.Keys.Add(new KeyInfoViewModel
                    {
                        KeyName = key.KeyName,
                        Organisation = firstCert.Org,
                        SubjectTitle = firstCert.SubjectTitle,
                        CertificationInformation = firstCert
                    });
                }
            }

            // This flag is shared by the three callbacks below and the polling loop at the end.
            // OnDisappearing acts only while it is still set, so leaving the page after a
            // selection keeps that selection.
            bool selectKeyPageIsOpened = true;

            DepositSignKeySelectedResult keySelectedRequestResult = new DepositSignKeySelectedResult();

            viewModel.AfterKeySelected = (DepositSignKeySelectedResult keySelectedResult) =>
            {
                keySelectedRequestResult = keySelectedResult;
                selectKeyPageIsOpened = false;
                return null;
            };

            DepositSignPage depositSignPage = new DepositSignPage(viewModel);

            // Handles the page closing without a selection or cancel, such as back navigation: the
            // result gets OperationCanceled unless it already holds a successful selection.
            depositSignPage.OnDisappearingEvent = () =>
            {
                if (selectKeyPageIsOpened)
                {
                    if (!keySelectedRequestResult.Success)
                    {
                        keySelectedRequestResult.ErrorMessage = Resources.OperationCanceled;
                    }

                    selectKeyPageIsOpened = false;
                }

                return null;
            };

            // Cancel sets only the error text and clears the flag.
            depositSignPage.AddCancelButton(null, null, (object sender, EventArgs e) =>
            {
                keySelectedRequestResult.ErrorMessage = Resources.OperationCanceled;
                selectKeyPageIsOpened = false;
            });

            // Hidden so the modal page is not covered; shown again after the wait.
            loading.Hide();

            // On Android the modal is pushed on the Detail of the MasterDetailPage. On phones that
            // page is MainPage itself; otherwise MainPage is a NavigationPage whose current page
            // is the MasterDetailPage. Both casts throw InvalidCastException if the page layout
            // differs. Other platforms push on MainPage directly.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    var masterDetailPage = (MasterDetailPage)Application.Current.MainPage;
                    masterDetailPage.Detail.Navigation.SmartPushModal(depositSignPage.WithinNavigationPage());
                }
                else
                {
                    var masterDetailPage = (MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
                    masterDetailPage.Detail.Navigation.SmartPushModal(depositSignPage.WithinNavigationPage());
                }
            }
            else
            {
                Application.Current.MainPage.Navigation.SmartPushModal(depositSignPage.WithinNavigationPage());
            }

            // Polls every 500 ms; awaiting Task.Delay lets the UI run the page and its callbacks
            // meanwhile. The method does not return until a callback clears the flag.
            while (selectKeyPageIsOpened)
            {
                await Task.Delay(500);
            }

            loading.Show();

            return keySelectedRequestResult;
        }

        /// <summary>
        /// Builds SIGNERKEYINFO text from the chosen DepositSign key in the same format as
        /// getMobileIdPrivateKeyInfo: a + line, then name=value lines for non-empty fields, joined
        /// with CRLF. Address fills both subjLocality and subjAddress. The certificate start and
        /// end dates are added as certBeginTime and certEndTime through Convert.
        /// </summary>
        private static GetPrivateKeyInfoResult getDepositSignPrivateKeyInfo(DepositSignKeySelectedResult keySelectedRequestResult)
        {
            var result = new GetPrivateKeyInfoResult();

            var privateKeyInfoList = new List<string>();

            var euSignOwnerInfo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "issuer", keySelectedRequestResult.KeyInfo.CertificationInformation.Issuer },
                { "issuerCN", keySelectedRequestResult.KeyInfo.CertificationInformation.IssuerCN },
                { "serial", keySelectedRequestResult.KeyInfo.CertificationInformation.Serial },
                { "subjOrg", keySelectedRequestResult.KeyInfo.CertificationInformation.Org },
                { "subjOrgUnit", keySelectedRequestResult.KeyInfo.CertificationInformation.OrgUnit },
                { "subjTitle", keySelectedRequestResult.KeyInfo.CertificationInformation.SubjectTitle },
                { "subjLocality", keySelectedRequestResult.KeyInfo.CertificationInformation.Address },
                { "subjFullName", keySelectedRequestResult.KeyInfo.CertificationInformation.FullName },
                { "subjAddress", keySelectedRequestResult.KeyInfo.CertificationInformation.Address },
                { "subjPhone", keySelectedRequestResult.KeyInfo.CertificationInformation.Phone },
                { "subjEMail", keySelectedRequestResult.KeyInfo.CertificationInformation.EMail },
                { "subjEDRPOUCode", keySelectedRequestResult.KeyInfo.CertificationInformation.Edrpou },
                { "subjDRFOCode", keySelectedRequestResult.KeyInfo.CertificationInformation.Drfo },

                { "certBeginTime", keySelectedRequestResult.KeyInfo.CertificationInformation.StartDate.Convert() },
                { "certEndTime", keySelectedRequestResult.KeyInfo.CertificationInformation.ExpireDate.Convert() }
            };

            privateKeyInfoList.Add("+");

            foreach (var ownerInfo in euSignOwnerInfo)
            {
                if (!string.IsNullOrEmpty(ownerInfo.Value))
                {
                    privateKeyInfoList.Add($"{ownerInfo.Key}={ownerInfo.Value}");
                }
            }

            result.Success = true;
            result.PrivateKeyInfo = string.Join("\r\n", privateKeyInfoList);

            return result;
        }

        /// <summary>
        /// Shows the DepositSign login page and waits for it the same way selectDepositSignKey
        /// does, returning the login result or one carrying OperationCanceled. A login stores its
        /// token in Settings.DepositSignToken, so later depositSign calls try that token before
        /// asking again.
        /// </summary>
        public static async Task<DepositSignAuthResult> DepositSignAuth(IProgressDialog loading)
        {
            DepositSignAuthResult authRequestResult = new DepositSignAuthResult();
            bool authPageIsOpen = true;

            DepositSignAuthPage depositSignAuthPage = new DepositSignAuthPage(new DepositSignAuthViewModel
            {
                AfterLogin = (DepositSignAuthResult authResult) =>
                {
                    authRequestResult = authResult;
                    // The token is saved from every AfterLogin result, whether or not Success is
                    // set.
                    Common.CoreStandard.Helpers.Settings.DepositSignToken = authResult.Token;
                    authPageIsOpen = false;
                    return null;
                }
            });

            depositSignAuthPage.OnDisappearingEvent = () =>
            {
                if (authPageIsOpen)
                {
                    if (!authRequestResult.Success)
                    {
                        authRequestResult.ErrorMessage = Resources.OperationCanceled;
                    }

                    authPageIsOpen = false;
                }

                return null;
            };

            depositSignAuthPage.AddCancelButton(null, null, (object sender, EventArgs e) =>
            {
                authRequestResult.ErrorMessage = Resources.OperationCanceled;
                authPageIsOpen = false;
            });

            // Follows the same hide, push, poll every 500 ms and show sequence as
            // selectDepositSignKey, with the same Android page layout casts.
            loading.Hide();

            if (Device.RuntimePlatform == Device.Android)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    var masterDetailPage = (MasterDetailPage)Application.Current.MainPage;
                    masterDetailPage.Detail.Navigation.SmartPushModal(depositSignAuthPage.WithinNavigationPage());
                }
                else
                {
                    var masterDetailPage = (MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
                    masterDetailPage.Detail.Navigation.SmartPushModal(depositSignAuthPage.WithinNavigationPage());
                }
            }
            else
            {
                Application.Current.MainPage.Navigation.SmartPushModal(depositSignAuthPage.WithinNavigationPage());
            }

            while (authPageIsOpen)
            {
                await Task.Delay(500);
            }

            loading.Show();

            return authRequestResult;
        }

        #endregion
    }
}
