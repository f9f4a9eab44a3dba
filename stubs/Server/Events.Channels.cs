// Stands in for the product's back-end: Belralio's channel methods (EVENTS.CHANNELS.*, EVENTS.CHANNELTAG.GET); the data is described in Events.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static partial class Events
    {
        public sealed class ChannelType
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Icon { get; set; }
            public int Sort { get; set; }
        }

        /// <summary>The channel with its counters, and ISSUBSCRIPTED / NOTIFY as the viewer sees it.</summary>
        static Dictionary<string, object> ChannelShape(Call c, Channel channel, Channel viewer) => new()
        {
            ["CODE"] = channel.Code, ["NAME"] = channel.Name, ["DESCRIPTION"] = channel.Description, ["ICON"] = channel.Icon, ["COLOR"] = channel.Color,
            ["FOLLOWING"] = channel.Follows.Count, ["FOLLOWERS"] = Channels(c).Count(ch => ch.Follows.Any(f => Same(f, channel.Code))),
            ["HUBSQT"] = Hubs(c).Count(h => Same(h.Channel, channel.Code)), ["LIKES"] = Favorites(c).Count(f => Same(f.Channel, channel.Code)),
            ["NOTICES"] = Notices(c).Count(n => Same(n.Channel, channel.Code)),
            ["SKYPE"] = channel.Skype, ["MOBILE"] = channel.Mobile, ["EMAIL"] = channel.Email, ["MESSAGING"] = channel.Messaging, ["ISBOT"] = channel.IsBot,
            ["ISSUBSCRIPTED"] = viewer?.Follows.Any(f => Same(f, channel.Code)) == true, ["NOTIFY"] = viewer?.Notify.Any(n => Same(n, channel.Code)) == true,
        };

        static object ChannelList(Call c, IEnumerable<Channel> channels, Channel viewer, int pageSize) =>
            new { SUCCESS = true, CHANNELS = channels.Select(ch => ChannelShape(c, ch, viewer)).ToList(), PAGESIZE = pageSize };

        /// <summary>Channels whose code, name or description hold SearchString (of the type, when given), by name, from the offset Count.</summary>
        [Method("EVENTS.CHANNELS.RETRIEVE")]
        static object RetrieveChannels(Call c)
        {
            var me = Mine(c, "CurrentChannel");
            var text = Param(c, "SearchString")?.Trim().TrimStart('@') ?? "";
            var type = Param(c, "ChannelType");
            var found = Channels(c).Where(ch => !Same(ch.Code, me.Code) && (type == null || ch.Type == type)
                && new[] { ch.Code, ch.Name, ch.Description }.Any(s => s?.Contains(text, StringComparison.OrdinalIgnoreCase) == true));
            int.TryParse(Param(c, "Count"), out var offset);
            return ChannelList(c, found.OrderBy(ch => ch.Name).Skip(offset).Take(PageSize(c)), me, PageSize(c));
        }

        /// <summary>All followers / followed channels of ChannelFollower at once (PAGESIZE 0: no more pages), as Channel sees them.</summary>
        static object Follow(Call c, bool followers)
        {
            var of = ChannelOf(c, Param(c, "ChannelFollower")) ?? throw new CallException(404, "There is no channel " + Param(c, "ChannelFollower") + ".");
            var found = followers ? Channels(c).Where(ch => ch.Follows.Any(f => Same(f, of.Code))) : of.Follows.Select(f => ChannelOf(c, f)).Where(ch => ch != null);
            return ChannelList(c, found, Mine(c, "Channel"), 0);
        }

        [Method("EVENTS.CHANNELS.GETFOLLOWERS")]
        static object Followers(Call c) => Follow(c, true);

        [Method("EVENTS.CHANNELS.GETFOLLOWING")]
        static object Following(Call c) => Follow(c, false);

        /// <summary>ChannelFollower (one of the user's) starts or stops following or being notified of Channel; unfollowing ends notifications too.</summary>
        static object Change(Call c, bool follows, bool add)
        {
            var me = Mine(c, "ChannelFollower");
            var channel = ChannelOf(c, Param(c, "Channel"));
            if (channel == null || Same(channel.Code, me.Code))
                return Fail(channel == null ? "There is no channel " + Param(c, "Channel") + "." : "A channel cannot follow itself.");
            foreach (var list in follows && !add ? new[] { me.Follows, me.Notify } : new[] { follows ? me.Follows : me.Notify })
                list.RemoveAll(code => Same(code, channel.Code));
            if (add)
                (follows ? me.Follows : me.Notify).Add(channel.Code);
            return Ok();
        }

        [Method("EVENTS.CHANNELS.SUBSCRIBE")]
        static object Subscribe(Call c) => Change(c, true, true);

        [Method("EVENTS.CHANNELS.UNSUBSCRIBE")]
        static object Unsubscribe(Call c) => Change(c, true, false);

        [Method("EVENTS.CHANNELS.NOTIFY")]
        static object Notify(Call c) => Change(c, false, true);

        [Method("EVENTS.CHANNELS.UNNOTIFY")]
        static object Unnotify(Call c) => Change(c, false, false);

        [Method("EVENTS.CHANNELS.GET.TYPES")]
        static object ChannelTypes(Call c) => c.Store.Section<List<ChannelType>>("channelTypes").Select(t => new { ID = t.Id, NAME = t.Name, ICON = t.Icon, SORT = t.Sort }).ToList();

        [Method("EVENTS.CHANNELS.GET.DETAILS")]
        static object ChannelDetails(Call c)
        {
            var channel = ChannelOf(c, Param(c, "Channel"));
            if (channel == null)
                return Fail("There is no channel " + Param(c, "Channel") + ".");
            var details = ChannelShape(c, channel, Mine(c, "ChannelFollower"));
            details["SUCCESS"] = true;
            return details;
        }

        /// <summary>Channels whose code or name begins with TagPart (its "@" aside), as "@code" tags, those followed most first.</summary>
        [Method("EVENTS.CHANNELTAG.GET")]
        static object ChannelTags(Call c)
        {
            var part = Param(c, "TagPart")?.Trim().TrimStart('@') ?? "";
            var tags = Channels(c).Where(ch => ch.Code.StartsWith(part, StringComparison.OrdinalIgnoreCase) || ch.Name?.StartsWith(part, StringComparison.OrdinalIgnoreCase) == true)
                .Select(ch => new { NAME = ch.Name, CODE = "@" + ch.Code.ToLowerInvariant(), FOLLOWING = Channels(c).Count(f => f.Follows.Any(x => Same(x, ch.Code))), Icon = ch.Icon })
                .OrderByDescending(t => t.FOLLOWING).Take(PageSize(c));
            return new { SUCCESS = true, TAGS = tags.ToList() };
        }
    }
}
