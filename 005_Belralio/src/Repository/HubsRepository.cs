/*
 * Wraps hub feed reads and hub changes as WebServiceHelper.Execute calls. The feed methods come in
 * next and previous pairs for the home feed, favorites, search, a single channel and a list. In
 * each pair both methods send the same DateTime as TIME and differ only in the remote method name.
 * Methods that add, share, quote or delete a hub first adjust the local counter through
 * ChannelCountersService, before the request exists. The counter therefore changes even if the
 * later call fails. ShareHub and UnshareHub take the channel from Settings.CurrentChannel instead
 * of from a parameter.
 */
using System;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Belralio.Model;
using Belralio.Tools;

namespace Belralio.Repository
{
    public static class HubsRepository
    {
        /// <summary>
        /// Takes the same arguments as GetPreviousHubs; only the remote method name differs. TIME
        /// is passed as a DateTime, and its serialization is left to WebServiceHelper.
        /// </summary>
        public static Task<HubsRequestResult> GetNextHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.HOME.GET.NEXT",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        public static Task<HubsRequestResult> GetPreviousHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.HOME.GET.PREVIOUS",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        /// <summary>
        /// Favorites pair: the same fields as the home feed methods, sent to the favorites remote
        /// methods.
        /// </summary>
        public static Task<HubsRequestResult> GetFavoriteNextHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.FAVORITES.GET.NEXT",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        public static Task<HubsRequestResult> GetFavoritePreviousHubs(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.FAVORITES.GET.PREVIOUS",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        /// <summary>
        /// Search takes no follower. CONTENT carries the search text unchanged, not uppercased like
        /// the codes.
        /// </summary>
        public static Task<HubsRequestResult> SearchNextHubs(DateTime time, string content)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.SEARCH.GET.NEXT",
                new
                {
                    TIME = time,
                    CONTENT = content
                });
        }

        public static Task<HubsRequestResult> SearchPreviousHubs(DateTime time, string content)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.SEARCH.GET.PREVIOUS",
                new
                {
                    TIME = time,
                    CONTENT = content
                });
        }

        /// <summary>
        /// Sends the text as CONTENT and returns a HashTagsRequestResult instead of a page of hubs.
        /// </summary>
        public static Task<HashTagsRequestResult> GetHashTags(string content)
        {
            return WebServiceHelper.Execute<HashTagsRequestResult>("EVENTS.HASHTAG.GET",
                new
                {
                    CONTENT = content
                });
        }

        /// <summary>
        /// Sends both a follower code and a channel code, each uppercased on its own, so either may
        /// be null.
        /// </summary>
        public static Task<HubsRequestResult> ChannelGetNext(string channelFollower, string channelCode, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.CHANNEL.GET.NEXT",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                    CHANNELCODE = (channelCode?.ToUpper()),
                });
        }

        public static Task<HubsRequestResult> ChannelGetPrevious(string channelFollower, string channelCode, DateTime time)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.CHANNEL.GET.PREVIOUS",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                    CHANNELCODE = (channelCode?.ToUpper()),
                });
        }

        /// <summary>
        /// Returns HubDetails directly instead of wrapping it in a RequestResult.
        /// </summary>
        public static Task<HubDetails> GetHubDetails(string channelFollower, string hubId)
        {
            return WebServiceHelper.Execute<HubDetails>("EVENTS.GET.DETAILS",
                new
                {
                    HUBID = hubId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        /// <summary>
        /// Pairs with RemoveFromFavorites. Both send HUBID and FOLLOWER, and neither touches the
        /// hub counter.
        /// </summary>
        public static Task<RequestResult> AddToFavorites(string channelFollower, string hubId)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.FAVORITES.ADD",
                new
                {
                    HUBID = hubId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        public static Task<RequestResult> RemoveFromFavorites(string channelFollower, string hubId)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.FAVORITES.REMOVE",
                new
                {
                    HUBID = hubId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        /// <summary>
        /// Decrements the counter before the request is built, and nothing in the returned task
        /// restores it if the deletion fails.
        /// </summary>
        public static Task<RequestResult> DeleteHub(string channelFollower, string hubId)
        {
            ChannelCountersService.DecrementUserProfileHubsQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.HUB.DELETE",
                new
                {
                    HUBID = hubId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        /// <summary>
        /// Increments the counter first, in the same order as DeleteHub. For example, a counter at
        /// 5 reads 6 before the request is even sent.
        /// </summary>
        public static Task<RequestResult> AddHub(string channelFollower, string content)
        {
            ChannelCountersService.IncrementUserProfileHubsQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.HUB.ADD",
                new
                {
                    FOLLOWER = (channelFollower?.ToUpper()),
                    CONTENT = content
                });
        }

        /// <summary>
        /// Counts a share as a new hub. If Settings.CurrentChannel is null, reading its Code throws
        /// synchronously here, after the counter has already been incremented.
        /// </summary>
        public static Task<RequestResult> ShareHub(string sourceHubId)
        {
            ChannelCountersService.IncrementUserProfileHubsQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.HUB.SHARE",
                new
                {
                    CHANNELCODE = (Settings.CurrentChannel.Code?.ToUpper()),
                    HUBID = sourceHubId
                });
        }

        /// <summary>
        /// Unlike ShareHub, this leaves the counter alone and is async. A null
        /// Settings.CurrentChannel therefore faults the returned task instead of throwing at the
        /// call.
        /// </summary>
        public static async Task<RequestResult> UnshareHub(string hubId)
        {
            return await WebServiceHelper.Execute<RequestResult>("EVENTS.HUB.UNSHARE",
                new
                {
                    CHANNELCODE = (Settings.CurrentChannel.Code?.ToUpper()),
                    HUBID = hubId
                });
        }

        /// <summary>
        /// Counts a quote as a new hub. CONTENT holds the new text and HUBID the source hub, sent
        /// unchanged.
        /// </summary>
        public static Task<RequestResult> QuoteHub(string channelFollower, string content, string sourceHubId)
        {
            ChannelCountersService.IncrementUserProfileHubsQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.HUB.QUOTE",
                new
                {
                    FOLLOWER = (channelFollower?.ToUpper()),
                    CONTENT = content,
                    HUBID = sourceHubId
                });
        }
    }
}
