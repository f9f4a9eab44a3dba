/*
 * Holds one document signature's details for display and re-checks it on request. The constructor
 * copies the stored signature's fields and leaves the status empty, which shows the neutral badge.
 * Verify reads the signed file and picks a path by the configured server version: older or missing
 * versions check the signature locally and save the outcome through the repository, newer ones ask
 * the repository to verify by Id. Both paths end in a setVerifyResult overload, which either fills
 * every detail field or blanks them so the matching Height rows collapse. VerificationStatus
 * drives StatusImageName, so the badge follows every status change.
 */
using System.Resources;
using System.Threading.Tasks;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using EUSignStandardCommon;
using EUSignStandardCommon.Model;
using SmartManager.Model;
using SmartManager.Repository;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class SignatureViewModel : BaseViewModel
    {
        private int _id;
        private string _userSign;
        private string _dateSign;
        private string _email;
        private string _post;
        private string _organization;
        private string _city;
        private string _organizationStateCode;
        private string _userStateCode;
        private string _keyCertificationCenter;
        private string _keyNumber;
        private string _comment;
        private string _verificationStatus;
        private string _statusImageName;
        private bool _isRefreshing;

        /// <summary>
        /// Raw signature payload passed to SignatureManager.Verify together with the file bytes on
        /// the local path.
        /// </summary>
        public string Signature;
        /// <summary>
        /// Path of the signed file; Verify reads its bytes on each call.
        /// </summary>
        public string FilePath;

        public SignatureViewModel(Signature signature, string filePath)
        {
            Id = signature.Id;
            UserSign = signature.UserSign;
            // Formatted as hour, minute, then day, month, year, e.g. 14:05, 03.02.2021;
            // setVerifyResult uses the same pattern so re-verified dates look the same.
            DateSign = signature.DateSign.ToString("HH:mm, dd.MM.yyyy");
            Email = signature.Email;
            Post = signature.Post;
            Organization = signature.Organization;
            City = signature.City;
            OrganizationStateCode = signature.OrganizationStateCode;
            UserStateCode = signature.UserStateCode;
            KeyCertificationCenter = signature.KeyCertificationCenter;
            KeyNumber = signature.KeyNumber;
            Comment = signature.Comment;
            // An empty status maps to the yellow badge, so a fresh view model shows as not yet
            // verified.
            VerificationStatus = "";

            Signature = signature.Sign;
            FilePath = filePath;
        }

        public int Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }

        public string UserSign
        {
            get => _userSign;
            set => SetPropertyChanged(ref _userSign, value);
        }

        /// <summary>
        /// Row height for the field: a star share when it has text, zero absolute height when empty
        /// so the row takes no space. Worked out on each read, with no backing field.
        /// </summary>
        public GridLength UserSignHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(UserSign))
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                    return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string DateSign
        {
            get => _dateSign;
            set => SetPropertyChanged(ref _dateSign, value);
        }

        public GridLength DateSignHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(DateSign))
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                    return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string Email
        {
            get => _email;
            set => SetPropertyChanged(ref _email, value);
        }

        public string Post
        {
            get => _post;
            set => SetPropertyChanged(ref _post, value);
        }

        public GridLength PostHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(Post))
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                    return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string Organization
        {
            get => _organization;
            set => SetPropertyChanged(ref _organization, value);
        }

        public GridLength OrganizationHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(Organization))
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                    return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string City
        {
            get => _city;
            set => SetPropertyChanged(ref _city, value);
        }

        public string OrganizationStateCode
        {
            get => _organizationStateCode;
            set => SetPropertyChanged(ref _organizationStateCode, value);
        }

        public GridLength OrganizationStateCodeHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(OrganizationStateCode))
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                    return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string UserStateCode
        {
            get => _userStateCode;
            set => SetPropertyChanged(ref _userStateCode, value);
        }

        public string KeyCertificationCenter
        {
            get => _keyCertificationCenter;
            set => SetPropertyChanged(ref _keyCertificationCenter, value);
        }

        public GridLength KeyCertificationCenterHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(KeyCertificationCenter))
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                    return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string KeyNumber
        {
            get => _keyNumber;
            set => SetPropertyChanged(ref _keyNumber, value);
        }

        public string Comment
        {
            get => _comment;
            set => SetPropertyChanged(ref _comment, value);
        }

        public GridLength CommentHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(Comment))
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                    return new GridLength(0, GridUnitType.Absolute);
            }
        }

        public string VerificationStatus
        {
            get => _verificationStatus;
            set
            {
                SetPropertyChanged(ref _verificationStatus, value);
                // Any value other than "+" or "-", including "" and null, falls to the yellow
                // badge.
                StatusImageName = value switch
                {
                    "+" => "award_green.png",
                    "-" => "award_red.png",
                    _ => "award_yellow.png"
                };
            }
        }

        public string StatusImageName
        {
            get => _statusImageName;
            set => SetPropertyChanged(ref _statusImageName, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetPropertyChanged(ref _isRefreshing, value);
        }

        /// <summary>
        /// Sets IsRefreshing for the duration of the check. The branch taken depends only on
        /// Settings.Properties.ItVersion, compared as compacted versions.
        /// </summary>
        public async Task Verify()
        {
            IsRefreshing = true;

            byte[] data = await FileHelper.GetFileData(FilePath);
            string itVersion = Settings.Properties.ItVersion;

            // A version string that is missing or below 2020.09 means the check runs in the app;
            // from 2020.09 on the repository verifies the attachment by Id.
            if (string.IsNullOrEmpty(itVersion) || VersionHelper.StringToCompactedVersion(itVersion) < VersionHelper.StringToCompactedVersion("2020.09"))
            {
                var result = await SignatureManager.Verify(Signature, data);
                setVerifyResult(result);

                // The indicator is cleared before the outcome is stored, so the page stops
                // spinning while the save is still running.
                IsRefreshing = false;

                // Stores the "+" or "-" status set just above, together with the certificate
                // details from the local result.
                await SignatureRepository.UpdateAttachmentSignature(Id, VerificationStatus, result.Info);
            }
            else
            {
                var result = await SignatureRepository.VerifyAttachmentSignature(Id);
                setVerifyResult(result);

                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Server outcome: the status string is taken as given, and only a "+" match through
        /// CompareEx counts as success and copies the signer details.
        /// </summary>
        private void setVerifyResult(VerifyAttachmentSignatureResult result)
        {
            VerificationStatus = result.Verification;
            if (Common.CoreStandard.Tools.Text.CompareEx(result.Verification, "+"))
            {
                DateSign = result.SignatureDate.ToString("HH:mm, dd.MM.yyyy");
                UserSign = result.Fio;
                Email = result.Email;
                Post = result.Post;
                Organization = result.Organization;
                City = result.City;
                OrganizationStateCode = result.OrganizationStateCode;
                UserStateCode = result.UserStateCode;
                KeyCertificationCenter = result.KeyCenter;
                KeyNumber = result.KeyNumber;
            }
            else
            {
                // Chained assignment runs right to left, so each property is set to empty and
                // raises its own change. Id and Comment are kept.
                UserSign = DateSign = Email = Post = Organization = City = OrganizationStateCode = UserStateCode = KeyCertificationCenter = KeyNumber = string.Empty;
            }
        }

        /// <summary>
        /// Local outcome: the Success flag alone decides, and the status is set to "+" or "-" after
        /// the detail fields are written.
        /// </summary>
        private void setVerifyResult(SignatureResult result)
        {
            if (result.Success)
            {
                DateSign = result.Info.DateSign.ToString("HH:mm, dd.MM.yyyy");
                UserSign = result.Info.UserSign;
                Email = result.Info.Email;
                Post = result.Info.Post;
                Organization = result.Info.Organization;
                City = result.Info.City;
                OrganizationStateCode = result.Info.OrganizationStateCode;
                UserStateCode = result.Info.UserStateCode;
                KeyCertificationCenter = result.Info.KeyCertificationCenter;
                KeyNumber = result.Info.KeyNumber;
                VerificationStatus = "+";
            }
            else
            {
                UserSign = DateSign = Email = Post = Organization = City = OrganizationStateCode = UserStateCode = KeyCertificationCenter = KeyNumber = string.Empty;
                VerificationStatus = "-";
            }
        }
    }
}
