/*
 * One channel entry read from JSON, with a display icon URL and a command that opens the channel.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Belralio.Model
{
    public class ChannelTag : Common.CoreStandard.Model.RequestResult
    {
        private Command _openChannelCommand;

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("CODE")]
        public string Code { get; set; }

        [JsonProperty("FOLLOWING")]
        public int Following { get; set; }

        [JsonProperty("Icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Falls back to "profile.png" when Icon is null or empty; otherwise GetContentFileUrl
        /// turns the icon code into a URL.
        /// </summary>
        public string IconUrl => !string.IsNullOrEmpty(Icon)
            ? Icon.GetContentFileUrl()
            : "profile.png";

        public Command OpenChannelCommand
            => _openChannelCommand ?? (_openChannelCommand = new Command(() => { MessagingCenter.Send(Common.CoreStandard.ApplicationBase.Current, "OpenChannelAction", Code.Replace("@", "")); }));
    }
}
