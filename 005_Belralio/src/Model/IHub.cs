/*
 * Describes a hub record through settable properties: text fields, two DateTime stamps, four bool
 * flags, and a link to another hub through SourceHubId and SourceHub.
 */
using System;

namespace Belralio.Model
{
    public interface IHub
    {
        string Id { get; set; }
        string SourceHubId { get; set; }

        string Context { get; set; }

        string Description { get; set; }

        string Icon { get; set; }

        string AvatarColor { get; set; }

        string ChannelName { get; set; }

        string ChannelCode { get; set; }

        DateTime TimeStamp { get; set; }

        bool IsFavorite { get; set; }

        bool HasComments { get; set; }
        bool IsRehubed { get; set; }
        bool ShowQuote { get; set; }

        /// <summary>
        /// SourceHub is typed as the concrete Hub class, not IHub, so implementers must supply a
        /// Hub.
        /// </summary>
        Hub SourceHub { get; set; }
        string HubType { get; set; }

        DateTime FavoriteTimeStamp { get; set; }
    }
}
