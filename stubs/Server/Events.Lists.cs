// Stands in for the product's back-end: Belralio's hub lists (EVENTS.LISTS.GET, EVENTS.LIST.*): a list gathers the hubs of its channel
// tags and the hubs that carry its hashtags. "hubLists" [HubList]: id, name, info, icon, channel (the owner; none: a company list that
// every channel sees), source ("C": kept by the company, not edited in the app), widget (its settings widget), tags, notify (codes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Events
    {
        public sealed class HubList
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Info { get; set; }
            public string Icon { get; set; }
            public string Channel { get; set; }
            public string Source { get; set; } = "U";
            public string Widget { get; set; }
            public List<ListTag> Tags { get; set; } = new();
            public List<string> Notify { get; set; } = new();
        }

        /// <summary>A channel (its code) or a hashtag (with its "#").</summary>
        public sealed class ListTag
        {
            public int Id { get; set; }
            public string Channel { get; set; }
            public string Hashtag { get; set; }
        }

        static List<HubList> Lists(Call c) => c.Store.Section<List<HubList>>("hubLists");

        static bool InList(Call c, HubList list, Hub hub) => list.Tags.Any(t => t.Channel != null ? Same(t.Channel, hub.Channel) : Tags(hub.Content).Any(h => Same(h, t.Hashtag)));

        static bool Sees(HubList list, Channel me) => list.Channel == null || Same(list.Channel, me.Code);

        static object ListShape(Call c, HubList list, Channel me) => new
        {
            ID = list.Id, NAME = list.Name, INFO = list.Info, ICON = list.Icon, SOURCE = list.Source, CWWID = list.Widget,
            TAGS = list.Tags.Select(t => new { ID = t.Id, CHANNELCODE = t.Channel, CHANNELNAME = t.Channel == null ? null : ChannelOf(c, t.Channel)?.Name, HASHTAGNAME = t.Hashtag }).ToList(),
            ISSUBSCRIPTED = Same(list.Channel, me.Code), NOTIFY = list.Notify.Any(n => Same(n, me.Code)),
        };

        [Method("EVENTS.LISTS.GET")]
        static object GetLists(Call c)
        {
            var me = Mine(c, "FOLLOWER");
            var text = Param(c, "SEARCHCONTENT") ?? "";
            int.TryParse(Param(c, "RETRIEVEDQUANTITY"), out var offset);
            var lists = Lists(c).Where(l => Sees(l, me) && (l.Name ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)).OrderBy(l => l.Id).Skip(offset).Take(PageSize(c));
            return new { SUCCESS = true, LISTS = lists.Select(l => ListShape(c, l, me)).ToList() };
        }

        static HubList ListOf(Call c) => Lists(c).FirstOrDefault(l => l.Id.ToString() == Param(c, "LISTID"));

        /// <summary>The list, which the channel sees.</summary>
        static HubList Seen(Call c, Channel me) => ListOf(c) is { } list && Sees(list, me) ? list : throw new CallException(404, "There is no list " + Param(c, "LISTID") + ".");

        /// <summary>The list when one of the user's channels owns it and the company does not keep it.</summary>
        static HubList Owned(Call c) => ListOf(c) is { Source: not "C" } list && ChannelOf(c, list.Channel)?.Users.Contains(c.User.Id) == true ? list : null;

        /// <summary>The TAGS sent ({ID, CHANNEL, HASHTAG}): a new ID for a new tag; unknown channels and empty tags are left out.</summary>
        static List<ListTag> TagsOf(Call c, HubList list)
        {
            var tags = new List<ListTag>();
            foreach (var tag in (c.Params?["TAGS"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var channel = ChannelOf(c, (string)tag["CHANNEL"]);
                var hashtag = ((string)tag["HASHTAG"])?.Trim().TrimStart('#');
                if (channel == null && string.IsNullOrEmpty(hashtag) || tags.Any(t => channel != null ? Same(t.Channel, channel.Code) : Same(t.Hashtag, "#" + hashtag)))
                    continue;
                var id = (int?)tag["ID"] ?? 0;
                tags.Add(new ListTag
                {
                    Id = id != 0 && list.Tags.Any(t => t.Id == id) ? id : Lists(c).SelectMany(l => l.Tags).Concat(tags).Select(t => t.Id).DefaultIfEmpty().Max() + 1,
                    Channel = channel?.Code, Hashtag = channel == null ? "#" + hashtag : null,
                });
            }
            return tags;
        }

        static object Save(Call c, HubList list)
        {
            var tags = TagsOf(c, list);
            if (string.IsNullOrWhiteSpace(Param(c, "NAME")) || tags.Count == 0)
                return Fail(tags.Count == 0 ? "A list needs channels or hashtags." : "A list needs a name.");
            list.Name = Param(c, "NAME").Trim();
            list.Info = Param(c, "INFO");
            list.Tags = tags;
            if (!Lists(c).Contains(list))
                Lists(c).Add(list);
            return Ok();
        }

        [Method("EVENTS.LIST.ADD")]
        static object AddList(Call c) => Save(c, new HubList { Id = Lists(c).Select(l => l.Id).DefaultIfEmpty().Max() + 1, Channel = Mine(c, "CHANNELCODE").Code });

        [Method("EVENTS.LIST.UPDATE")]
        static object UpdateList(Call c) => Owned(c) is { } list ? Save(c, list) : Fail("The list is not yours to change.");

        [Method("EVENTS.LIST.REMOVE")]
        static object RemoveList(Call c) => Owned(c) is { } list && Lists(c).Remove(list) ? Ok() : Fail("The list is not yours to delete.");

        static object NotifyList(Call c, bool on)
        {
            var me = Mine(c, "FOLLOWER");
            var list = Seen(c, me);
            list.Notify.RemoveAll(n => Same(n, me.Code));
            if (on)
                list.Notify.Add(me.Code);
            return Ok();
        }

        [Method("EVENTS.LIST.NF.SUBSCRIBE")]
        static object NotifyListOn(Call c) => NotifyList(c, true);

        [Method("EVENTS.LIST.NF.UNSUBSCRIBE")]
        static object NotifyListOff(Call c) => NotifyList(c, false);

        static object ListFeed(Call c, bool next)
        {
            var me = Mine(c, "FOLLOWER");
            var list = Seen(c, me);
            var text = Param(c, "SEARCHCONTENT") ?? "";
            return Feed(c, Hubs(c).Where(h => InList(c, list, h) && (h.Content ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)), next, me.Code);
        }

        [Method("EVENTS.LIST.GET.NEXT")]
        static object ListNext(Call c) => ListFeed(c, true);

        [Method("EVENTS.LIST.GET.PREVIOUS")]
        static object ListPrevious(Call c) => ListFeed(c, false);
    }
}
