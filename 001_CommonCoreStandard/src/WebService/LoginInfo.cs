using Newtonsoft.Json;

namespace Common.CoreStandard.WebService
{
    /// <summary>
    /// The outcome of a sign-in: the server's reply, or the reason it failed.
    /// </summary>
    public class LoginInfo
    {
        [JsonProperty("SUCCESS")]
        public bool Success { get; set; }

        [JsonProperty("ERRORMESSAGE")]
        public string FailReason { get; set; }

        [JsonProperty("TICKET")]
        public string Ticket { get; set; }

        [JsonProperty("LOGIN")]
        public string Login { get; set; }

        [JsonProperty("USERID")]
        public string UserId { get; set; }

        [JsonProperty("USERNAME")]
        public string UserName { get; set; }
    }
}
