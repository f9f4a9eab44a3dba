/*
 * Wraps list operations on the events service: reading lists, creating lists from tags or from
 * keywords, updating, removing, paging a list's hubs, and toggling subscriptions and
 * notifications. Creating and updating from tags both turn each ListTag into a dictionary with the
 * keys ID, CHANNEL and HASHTAG before sending the collection as TAGS. Only the channel code inside
 * each tag is uppercased. Lists are addressed by an integer id, and follower codes are uppercased,
 * with null codes staying null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Belralio.Model;

namespace Belralio.Repository
{
    public static class ListRepository
    {
        /// <summary>
        /// searchContent defaults to null and is then sent as a null SEARCHCONTENT. The retrievedQt
        /// count is passed as RETRIEVEDQUANTITY without any check.
        /// </summary>
        public static Task<HubListsRequestResult> GetLists(string channelFollower, int retrievedQt, string searchContent = null)
        {
            return WebServiceHelper.Execute<HubListsRequestResult>("EVENTS.LISTS.GET",
                new
                {
                    FOLLOWER = (channelFollower?.ToUpper()),
                    RETRIEVEDQUANTITY = retrievedQt,
                    SEARCHCONTENT = searchContent
                });
        }

        public static Task<RequestResult> AddList(string name, string info, string channelCode, IEnumerable<ListTag> tags)
        {
            // Building plain dictionaries fixes the key names sent for each tag to ID, CHANNEL and
            // HASHTAG, whatever ListTag's own property names are.
            var tagsArray = new List<Dictionary<string, object>>();

            // A null tags collection throws here, before any request is made; an empty one sends
            // an empty TAGS array. For example, a tag with channel "news" and hashtag "x" becomes
            // ID, CHANNEL "NEWS", HASHTAG "x".
            foreach (var tag in tags)
            {
                tagsArray.Add(new Dictionary<string, object>
                {
                    {"ID", tag.Id},
                    {"CHANNEL", (tag.ChannelCode?.ToUpper())},
                    {"HASHTAG", tag.Hashtag}
                });
            }

            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.ADD",
                new
                {
                    NAME = name,
                    INFO = info,
                    CHANNELCODE = (channelCode?.ToUpper()),
                    TAGS = tagsArray
                });
        }

        /// <summary>
        /// This overload is chosen when the fourth argument is a string, and it sends the text as
        /// WORDS to a separate remote method without building tags. A literal null as the fourth
        /// argument cannot pick between the two overloads and will not compile.
        /// </summary>
        public static Task<RequestResult> AddList(string name, string info, string channelCode, string keywords)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.ADDWITHWORDS",
                new
                {
                    NAME = name,
                    INFO = info,
                    CHANNELCODE = (channelCode?.ToUpper()),
                    WORDS = keywords
                });
        }

        /// <summary>
        /// Sends only the list id; no follower or channel code goes with it.
        /// </summary>
        public static Task<RequestResult> Remove(int listId)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.REMOVE",
                new
                {
                    LISTID = listId
                });
        }

        /// <summary>
        /// Repeats AddList's tag conversion but sends LISTID and no channel code, so updating a
        /// list does not change its channel.
        /// </summary>
        public static Task<RequestResult> UpdateList(int listId, string name, string info, IEnumerable<ListTag> tags)
        {
            var tagsArray = new List<Dictionary<string, object>>();

            foreach (var tag in tags)
            {
                tagsArray.Add(new Dictionary<string, object>
                {
                    {"ID", tag.Id},
                    {"CHANNEL", (tag.ChannelCode?.ToUpper())},
                    {"HASHTAG", tag.Hashtag}
                });
            }

            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.UPDATE",
                new
                {
                    LISTID = listId,
                    NAME = name,
                    INFO = info,
                    TAGS = tagsArray
                });
        }

        /// <summary>
        /// The list feed pair adds SEARCHCONTENT to the usual id, time and follower fields; the two
        /// methods differ only in the remote method name.
        /// </summary>
        public static Task<HubsRequestResult> GetPreviousHubs(int listId, System.DateTime time, string channelFollower, string searchContent)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.LIST.GET.PREVIOUS",
                new
                {
                    LISTID = listId,
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                    SEARCHCONTENT = searchContent
                });
        }

        public static Task<HubsRequestResult> GetNextHubs(int listId, System.DateTime time, string channelFollower, string searchContent)
        {
            return WebServiceHelper.Execute<HubsRequestResult>("EVENTS.LIST.GET.NEXT",
                new
                {
                    LISTID = listId,
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                    SEARCHCONTENT = searchContent
                });
        }

        /// <summary>
        /// Pairs with UnSubscribe. Both send LISTID and FOLLOWER and differ only in the remote
        /// method name.
        /// </summary>
        public static Task<RequestResult> Subscribe(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.SUBSCRIBE",
                new
                {
                    LISTID = listId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        public static Task<RequestResult> UnSubscribe(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.UNSUBSCRIBE",
                new
                {
                    LISTID = listId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        /// <summary>
        /// The notification pair sends the same fields as Subscribe, to remote methods whose names
        /// carry NF.
        /// </summary>
        public static Task<RequestResult> SubscribeNotifications(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.NF.SUBSCRIBE",
                new
                {
                    LISTID = listId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        public static Task<RequestResult> UnSubscribeNotifications(int listId, string channelFollower)
        {
            return WebServiceHelper.Execute<RequestResult>("EVENTS.LIST.NF.UNSUBSCRIBE",
                new
                {
                    LISTID = listId,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }
    }
}
