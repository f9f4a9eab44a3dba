/*
 * Wraps channel operations as remote calls: each method passes a command name and an anonymous
 * payload object to WebServiceHelper.Execute and returns its task without awaiting it. Channel and
 * follower codes are upper-cased with the current culture through ?.ToUpper(), so a null code
 * stays null in the payload instead of throwing. Subscribe and UnSubscribe also adjust a local
 * following counter before the request starts.
 */
namespace Belralio.Repository
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Common.CoreStandard;
    using Common.CoreStandard.Model;

    using Belralio.Model;
    using Belralio.Tools;

    public static class ChannelsRepository
    {
        /// <summary>
        /// searchString and typeId go out unchanged, unlike currentChannel; when typeId is omitted
        /// the payload carries ChannelType as null.
        /// </summary>
        public static Task<ChannelsRequestResult> GetChannels(string currentChannel, int count, string searchString, string typeId = null)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("EVENTS.CHANNELS.RETRIEVE", new
            {
                Count = count,
                SearchString = searchString,
                CurrentChannel = currentChannel?.ToUpper(),
                ChannelType = typeId
            }, null);
        }

        /// <summary>
        /// The follower is the first parameter but is sent as ChannelFollower, and currentChannel
        /// is sent as Channel, so callers must keep this argument order.
        /// </summary>
        public static Task<ChannelsRequestResult> GetFollowers(string channelFollower, string currentChannel)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("EVENTS.CHANNELS.GETFOLLOWERS", new
            {
                Channel = currentChannel?.ToUpper(),
                ChannelFollower = channelFollower?.ToUpper()
            }, null);
        }

        /// <summary>
        /// The parameter order matches GetFollowers, with the follower first; only the command name
        /// differs.
        /// </summary>
        public static Task<ChannelsRequestResult> GetFollowing(string channelFollower, string channelCode)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("EVENTS.CHANNELS.GETFOLLOWING", new
            {
                Channel = channelCode?.ToUpper(),
                ChannelFollower = channelFollower?.ToUpper()
            }, null);
        }

        public static Task<RequestResult> Subscribe(string channelFollower, string channelToFollow)
        {
            // The counter is incremented synchronously before the request is issued and is not
            // rolled back if the returned task faults or the result reports failure.
            ChannelCountersService.IncrementUserProfileFollowingQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.SUBSCRIBE", new
            {
                ChannelFollower = channelFollower?.ToUpper(),
                Channel = channelToFollow?.ToUpper()
            }, null);
        }

        public static Task<RequestResult> UnSubscribe(string channelFollower, string channelToUnfollow)
        {
            // This mirrors Subscribe: the counter is decremented first, whatever the outcome of
            // the request.
            ChannelCountersService.DecrementUserProfileFollowingQt();

            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.UNSUBSCRIBE", new
            {
                ChannelFollower = channelFollower?.ToUpper(),
                Channel = channelToUnfollow?.ToUpper()
            }, null);
        }

        /// <summary>
        /// Notification subscription is a separate command from following and leaves the local
        /// counters untouched.
        /// </summary>
        public static Task<RequestResult> SubscribeNotifications(string channelFollower, string channelToFollow)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.NOTIFY", new
            {
                ChannelFollower = channelFollower?.ToUpper(),
                Channel = channelToFollow?.ToUpper()
            }, null);
        }

        public static Task<RequestResult> UnSubscribeNotifications(string channelFollower, string channelToUnfollow)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNELS.UNNOTIFY", new
            {
                ChannelFollower = channelFollower?.ToUpper(),
                Channel = channelToUnfollow?.ToUpper()
            }, null);
        }

        public static Task<List<ChannelType>> GetTypes()
        {
            // An empty anonymous object is sent as the payload rather than null.
            return WebServiceHelper.Execute<List<ChannelType>>("EVENTS.CHANNELS.GET.TYPES", new
            {
            }, null);
        }

        public static Task<ChannelDetails> GetChannelDetails(string channelFollower, string channelCode)
        {
            return WebServiceHelper.Execute<ChannelDetails>("EVENTS.CHANNELS.GET.DETAILS", new
            {
                ChannelFollower = channelFollower?.ToUpper(),
                Channel = channelCode?.ToUpper()
            }, null);
        }

        /// <summary>
        /// tagPart is passed as typed, without upper-casing, unlike the channel codes.
        /// </summary>
        public static Task<ChannelTagsRequestResult> GetChannelTags(string tagPart)
        {
            return WebServiceHelper.Execute<ChannelTagsRequestResult>("EVENTS.CHANNELTAG.GET", new
            {
                TagPart = tagPart
            }, null);
        }

        /// <summary>
        /// Only the channel code is sent; no follower is included in this payload.
        /// </summary>
        public static Task<RequestResult> SetActive(string code)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.CHANNEL.SETACTIVE", new
            {
                Channel = code?.ToUpper()
            }, null);
        }
    }
}
