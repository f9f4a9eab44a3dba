/*
 * Holds the signature-verification details returned by the server and the Realm-stored profile of
 * a user. UserInfo derives its display fields while JSON is read: setting Fio fills Name and
 * ShortName, and setting Photo fills PhotoName and PhotoUrl. The stored values therefore depend on
 * those setters having run. ToUser copies the identifying fields into a User, and ToString yields
 * the Id.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    /// <summary>
    /// Details of a signature check on an attachment, read from upper-case JSON keys. SIGNDATE and
    /// VERIFICATIONDATE deserialize directly to DateTime.
    /// </summary>
    public class VerifyAttachmentSignatureResult
    {
        [JsonProperty("SIGNDATE")]
        public System.DateTime SignatureDate { get; set; }

        [JsonProperty("FIO")]
        public string Fio { get; set; }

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
        public string KeyCenter { get; set; }

        [JsonProperty("KEYNUMBER")]
        public string KeyNumber { get; set; }

        [JsonProperty("VERIFICATION")]
        public string Verification { get; set; }

        [JsonProperty("VERIFICATIONDATE")]
        public System.DateTime VerificationDate { get; set; }
    }

    [Realms.Preserve(AllMembers = true)]
    public class UserInfo : RealmObject
    {
        [WovenProperty]
        [JsonProperty("USERID")]
        [Preserve]
        public string Id { get; set; }

        string _fio;
        [JsonProperty("FIO")]
        public string Fio
        {
            get => _fio;
            set
            {
                _fio = value;
                // Name keeps the whole trimmed value. A null value sets Name to null.
                Name = value?.Trim();
                // A null or empty value skips this block, so ShortName keeps whatever it held
                // before.
                if (!string.IsNullOrEmpty(value))
                {
                    // Example: " A B C " trims and splits into three parts, so ShortName becomes
                    // "A B". A single word "A" becomes ShortName "A".
                    var parts = value.Trim().Split(' ');
                    ShortName = parts.Length > 1 ? string.Join(" ", parts[0], parts[1]) : parts[0];
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string Name { get; set; }

        [Preserve]
        [WovenProperty]
        public string ShortName { get; set; }

        string _photo;
        [JsonProperty("PHOTO")]
        public string Photo
        {
            get => _photo;
            set
            {
                // PhotoName keeps the raw value exactly as received.
                _photo = PhotoName = value;
                // An empty or null photo falls back to the name "profile.png". Otherwise the
                // Common GetContentFileUrl extension turns the name into a URL.
                PhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        [WovenProperty]
        [Preserve]
        public string PhotoName { get; set; }

        [Preserve]
        [WovenProperty]
        public string PhotoUrl { get; set; }


        /// <summary>
        /// The same fixed color string is returned for every user. It has no setter and no Realm
        /// attributes.
        /// </summary>
        public string Color => ("#949AA5");

        /// <summary>
        /// Only Id, Name and PhotoName are copied. ShortName and PhotoUrl are left unset on the
        /// User.
        /// </summary>
        public User ToUser()
        {
            return new User()
            {
                Id = Id,
                Name = Name,
                PhotoName = PhotoName,
            };
        }

        /// <summary>
        /// Returns the Id, so string formatting or display of a UserInfo shows the user id.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }
    }
}
