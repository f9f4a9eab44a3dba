/*
 * A person as the server lists them: login, display name and photo name, each under an upper-case
 * JSON name.
 */
using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    public class Contact
    {
        public Contact()
        {
        }

        /// <summary>
        /// Builds a contact known only by its login.
        /// </summary>
        public Contact(string login)
        {
            Login = login;
        }

        [JsonProperty("LOGIN")]
        public string Login { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("PHOTO")]
        public string PhotoName { get; set; }
    }
}
