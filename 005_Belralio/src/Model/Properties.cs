/*
 * Account-level properties read from JSON: access flag, help link, content and widget URL masks,
 * available user channels, and feature toggles for do-not-disturb, page tracking and relocation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class Properties : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("HASACCESS")]
        public bool HasAccess { get; set; }

        [JsonProperty("HELPLINK")]
        public string HelpLink { get; set; }

        /// <summary>
        /// DOWNLOADCONTENTMASK maps to DownloadContentLinkMask.
        /// </summary>
        [JsonProperty("DOWNLOADCONTENTMASK")]
        public string DownloadContentLinkMask { get; set; }

        /// <summary>
        /// UPLOADCONTENTMASK maps to UploadContentLinkMask.
        /// </summary>
        [JsonProperty("UPLOADCONTENTMASK")]
        public string UploadContentLinkMask { get; set; }

        [JsonProperty("WIDGETMASK")]
        public string WidgetMask { get; set; }

        /// <summary>
        /// USERCHANNELS maps to AvailableChannels.
        /// </summary>
        [JsonProperty("USERCHANNELS")]
        public List<UserChannel> AvailableChannels { get; set; }

        [JsonProperty("ALLOWNOTDISTURB")]
        public bool AllowNotDisturb { get; set; }

        [JsonProperty("TRACKPAGES")]
        public bool TrackPages { get; set; }

        /// <summary>
        /// ISRELOCENABLED maps to IsRelocationEnabled.
        /// </summary>
        [JsonProperty("ISRELOCENABLED")]
        public bool IsRelocationEnabled { get; set; }
    }
}
