// Stands in for the product's back-end: Belralio's EVENTS.* methods (properties, page tracking, feeds, hubs, favourites, hashtags;
// channels in Events.Channels.cs, hub lists in Events.Lists.cs, hub comments in Events.Comments.cs). Data (data.events.json):
// - "channels" [Channel]: code (upper case, unique), name, description, icon (content name), color, type (a "channelTypes" id),
//   skype, mobile, email, workplace (widget id), canPost, messaging (may chat), isBot; users: the ids of data.json's users who act as
//   this channel (their channels in this order; the first is current); follows: the codes it follows; notify: the codes whose new
//   hubs it is told of. Followers of X are the channels whose follows hold X.
// - "channelTypes" [{id, name, icon, sort}], "hubs" [Hub], "hubFavorites" [Favorite], "hubLists" [HubList], "hashtags" ["#tag"],
//   "messages" [Message] (hub comments: chatId is the hub's id), "pageViews" (EVENTS.TRACKPAGE as sent),
//   "events": {pageSize (of every paged reply), helpHtml (the help page, served as content belralio-help.html), trackPages, allowNotDisturb}.
// Paging: *.PREVIOUS gives up to pageSize items older than TIME, newest first; *.NEXT the pageSize items next newer than TIME; PAGESIZE is pageSize.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    public static partial class Events
    {
        public const string AppId = "BELRALIO";

        public sealed class Channel
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            public string Color { get; set; }
            public string Type { get; set; }
            public string Skype { get; set; }
            public string Mobile { get; set; }
            public string Email { get; set; }
            public string Workplace { get; set; }
            public bool CanPost { get; set; }
            public bool Messaging { get; set; }
            public bool IsBot { get; set; }
            public List<string> Users { get; set; } = new();
            public List<string> Follows { get; set; } = new();
            public List<string> Notify { get; set; } = new();
        }

        /// <summary>Type "C" a plain hub, "S" a share of Source, "Q" a quote of Source with Content.</summary>
        public sealed class Hub
        {
            public string Id { get; set; }
            public string Channel { get; set; }
            public string Content { get; set; }
            public DateTime Time { get; set; }
            public string Type { get; set; } = "C";
            public string Source { get; set; }
        }

        public sealed class Favorite
        {
            public string Channel { get; set; }
            public string Hub { get; set; }
            public DateTime Time { get; set; }
        }

        public sealed class Message
        {
            public string Id { get; set; }
            public string ChatId { get; set; }
            public string Channel { get; set; }
            public string UserId { get; set; }
            public string Content { get; set; }
            public DateTime Time { get; set; }
        }

        public sealed class Options
        {
            public int PageSize { get; set; } = 10;
            public string HelpHtml { get; set; }
            public bool TrackPages { get; set; }
            public bool AllowNotDisturb { get; set; }
        }

        static readonly Regex Hashtag = new(@"#[\p{L}\p{N}_]+");

        static List<Channel> Channels(Call c) => c.Store.Section<List<Channel>>("channels");
        static List<Hub> Hubs(Call c) => c.Store.Section<List<Hub>>("hubs");
        static List<Favorite> Favorites(Call c) => c.Store.Section<List<Favorite>>("hubFavorites");
        static List<Message> Messages(Call c) => c.Store.Section<List<Message>>("messages");
        static int PageSize(Call c) => c.Store.Section<Options>("events").PageSize;

        static bool Same(string a, string b) => string.Equals(a?.TrimStart('@'), b?.TrimStart('@'), StringComparison.OrdinalIgnoreCase);

        static string Param(Call c, string name) => c.Params?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value is JsonValue v ? v.ToString() : null;

        static Channel ChannelOf(Call c, string code) => Channels(c).FirstOrDefault(ch => Same(ch.Code, code));

        /// <summary>The channel the parameter names, which must be one of the signed-in user's.</summary>
        static Channel Mine(Call c, string name) => ChannelOf(c, Param(c, name)) is { } channel && channel.Users.Contains(c.User.Id)
            ? channel : throw new CallException(403, "The channel " + Param(c, name) + " is not yours.");

        static DateTime Time(Call c) => DateTimeOffset.TryParse(Param(c, "TIME"), null, System.Globalization.DateTimeStyles.AssumeLocal, out var time) ? time.UtcDateTime : DateTime.UtcNow;

        static object Ok(string message = null) => new { SUCCESS = true, ERRORMESSAGE = (string)null, SUCCESSMESSAGE = message };

        static object Fail(string message) => new { SUCCESS = false, ERRORMESSAGE = message };

        /// <summary>A new id that none of the items has.</summary>
        static string NewId(Call c, string prefix, IEnumerable<string> ids)
        {
            string id;
            do id = prefix + c.Store.NextId();
            while (ids.Contains(id));
            return id;
        }

        static IEnumerable<string> Tags(string content) => Hashtag.Matches(content ?? "").Select(m => m.Value.ToLowerInvariant()).Distinct();

        /// <summary>The page before (older than) or after TIME, newest first.</summary>
        static List<T> Page<T>(Call c, IEnumerable<T> items, Func<T, DateTime> time, bool next)
        {
            var at = Time(c);
            var page = next ? items.Where(i => time(i) > at).OrderBy(time) : items.Where(i => time(i) < at).OrderByDescending(time);
            return page.Take(PageSize(c)).OrderByDescending(time).ToList();
        }

        static object Feed(Call c, IEnumerable<Hub> hubs, bool next, string follower)
        {
            var page = Page(c, hubs, h => h.Time, next);
            return new { SUCCESS = true, EVENTS = page.Select(h => Shape(c, h, follower)).ToList(), PAGESIZE = PageSize(c) };
        }

        static Hub SourceOf(Call c, Hub hub) => hub.Source == null ? null : Hubs(c).FirstOrDefault(h => h.Id == hub.Source);

        /// <summary>The hub as the follower sees it; ISREHUB: the follower has shared or quoted the hub's original.</summary>
        static Dictionary<string, object> Shape(Call c, Hub hub, string follower, bool nested = false)
        {
            var channel = ChannelOf(c, hub.Channel);
            var source = SourceOf(c, hub);
            var original = hub.Type == "S" && source != null ? source.Id : hub.Id;
            var favorite = Favorites(c).FirstOrDefault(f => f.Hub == hub.Id && Same(f.Channel, follower));
            return new Dictionary<string, object>
            {
                ["ID"] = hub.Id, ["SOURCEHUBID"] = source?.Id, ["DESCRIPTION"] = hub.Content ?? "", ["ICON"] = channel?.Icon, ["COLOR"] = channel?.Color,
                ["CHANNELNAME"] = channel?.Name, ["CHANNELCODE"] = hub.Channel, ["TIMESTAMP"] = hub.Time, ["FAVORITETIMESTAMP"] = favorite?.Time ?? default,
                ["ISFAVORITE"] = favorite != null, ["HASCOMMENT"] = Messages(c).Any(m => m.ChatId == hub.Id),
                ["ISREHUB"] = Hubs(c).Any(h => h.Type != "C" && h.Source == original && Same(h.Channel, follower)),
                ["SHOWQUOTE"] = source != null && hub.Type == "Q", ["SOURCE"] = nested || source == null ? null : Shape(c, source, follower, true),
                ["HUBTYPE"] = source == null ? "C" : hub.Type,
            };
        }

        [Method("EVENTS.PROPERTIES.GET")]
        internal static object Properties(Call c)
        {
            var options = c.Store.Section<Options>("events");
            c.Store.Files["belralio-help.html"] = Encoding.UTF8.GetBytes(options.HelpHtml ?? "");
            var channels = Channels(c).Where(ch => ch.Users.Contains(c.User.Id)).Select(ch =>
            {
                var shape = ChannelShape(c, ch, ch);
                shape["CANPOST"] = ch.CanPost;
                shape["ACTIVE"] = true;
                shape["CABINETWIDGETCODE"] = ch.Workplace;
                return shape;
            });
            return new
            {
                SUCCESS = true, HASACCESS = true, HELPLINK = c.Host.BaseUrl + "/content/belralio-help.html", DOWNLOADCONTENTMASK = c.Host.BaseUrl + "/content/{0}",
                UPLOADCONTENTMASK = c.Host.BaseUrl + "/upload", WIDGETMASK = c.Host.BaseUrl + "/widget?id={0}", USERCHANNELS = channels.ToList(),
                ALLOWNOTDISTURB = options.AllowNotDisturb, TRACKPAGES = options.TrackPages, ISRELOCENABLED = c.User.Tracking > 0,
            };
        }

        [Method("EVENTS.TRACKPAGE")]
        static object TrackPage(Call c)
        {
            c.Store.Section<List<JsonObject>>("pageViews").Add((JsonObject)c.Params.DeepClone());
            return true;
        }

        /// <summary>The hubs of the channel and of those it follows.</summary>
        static object Home(Call c, bool next)
        {
            var me = Mine(c, "FOLLOWER");
            return Feed(c, Hubs(c).Where(h => Same(h.Channel, me.Code) || me.Follows.Any(f => Same(f, h.Channel))), next, me.Code);
        }

        [Method("EVENTS.HOME.GET.NEXT")]
        static object HomeNext(Call c) => Home(c, true);

        [Method("EVENTS.HOME.GET.PREVIOUS")]
        static object HomePrevious(Call c) => Home(c, false);

        [Method("EVENTS.CHANNEL.GET.NEXT")]
        static object ChannelNext(Call c) => Feed(c, Hubs(c).Where(h => Same(h.Channel, Param(c, "CHANNELCODE"))), true, Mine(c, "FOLLOWER").Code);

        [Method("EVENTS.CHANNEL.GET.PREVIOUS")]
        static object ChannelPrevious(Call c) => Feed(c, Hubs(c).Where(h => Same(h.Channel, Param(c, "CHANNELCODE"))), false, Mine(c, "FOLLOWER").Code);

        /// <summary>Hubs whose text (hashtags included) holds CONTENT, seen by the user's first channel (the call names none).</summary>
        static object Search(Call c, bool next)
        {
            var text = Param(c, "CONTENT")?.Trim() ?? "";
            var hubs = Hubs(c).Where(h => text != "" && (h.Content ?? "").Contains(text, StringComparison.OrdinalIgnoreCase));
            return Feed(c, hubs, next, Channels(c).FirstOrDefault(ch => ch.Users.Contains(c.User.Id))?.Code);
        }

        [Method("EVENTS.SEARCH.GET.NEXT")]
        static object SearchNext(Call c) => Search(c, true);

        [Method("EVENTS.SEARCH.GET.PREVIOUS")]
        static object SearchPrevious(Call c) => Search(c, false);

        static object FavoriteFeed(Call c, bool next)
        {
            var me = Mine(c, "FOLLOWER");
            var page = Page(c, Favorites(c).Where(f => Same(f.Channel, me.Code)), f => f.Time, next);
            var hubs = page.Select(f => Hubs(c).FirstOrDefault(h => h.Id == f.Hub)).Where(h => h != null);
            return new { SUCCESS = true, EVENTS = hubs.Select(h => Shape(c, h, me.Code)).ToList(), PAGESIZE = PageSize(c) };
        }

        [Method("EVENTS.FAVORITES.GET.NEXT")]
        static object FavoritesNext(Call c) => FavoriteFeed(c, true);

        [Method("EVENTS.FAVORITES.GET.PREVIOUS")]
        static object FavoritesPrevious(Call c) => FavoriteFeed(c, false);

        [Method("EVENTS.FAVORITES.ADD")]
        static object AddFavorite(Call c)
        {
            var me = Mine(c, "FOLLOWER");
            var id = Param(c, "HUBID");
            if (!Hubs(c).Any(h => h.Id == id))
                return Fail("There is no hub " + id + ".");
            if (!Favorites(c).Any(f => f.Hub == id && Same(f.Channel, me.Code)))
                Favorites(c).Add(new Favorite { Channel = me.Code, Hub = id, Time = DateTime.UtcNow });
            return Ok();
        }

        [Method("EVENTS.FAVORITES.REMOVE")]
        static object RemoveFavorite(Call c)
        {
            var me = Mine(c, "FOLLOWER");
            Favorites(c).RemoveAll(f => f.Hub == Param(c, "HUBID") && Same(f.Channel, me.Code));
            return Ok();
        }

        [Method("EVENTS.GET.DETAILS")]
        static object HubDetails(Call c)
        {
            var hub = Hubs(c).FirstOrDefault(h => h.Id == Param(c, "HUBID"));
            if (hub == null)
                return Fail("There is no hub " + Param(c, "HUBID") + ".");
            var details = Shape(c, hub, Mine(c, "FOLLOWER").Code);
            details["SUCCESS"] = true;
            details["HASHTAGS"] = Tags(hub.Content).ToList();
            details["MOBILEACTIONS"] = new Dictionary<string, object>();
            return details;
        }

        static object Post(Call c, Channel me, string type, string content, Hub source)
        {
            if (!me.CanPost)
                return Fail("The channel " + me.Name + " may not post.");
            if (source?.Type == "S")
                source = SourceOf(c, source) ?? source;
            var hub = new Hub { Id = NewId(c, "h", Hubs(c).Select(h => h.Id)), Channel = me.Code, Content = content, Time = DateTime.UtcNow, Type = type, Source = source?.Id };
            Hubs(c).Add(hub);
            var hashtags = c.Store.Section<List<string>>("hashtags");
            hashtags.AddRange(Tags(content).Where(t => !hashtags.Contains(t, StringComparer.OrdinalIgnoreCase)).ToList());
            Announce(c, me, hub);
            return Ok();
        }

        /// <summary>Tells the users of the channels that get notified of the author's hubs, or that keep notified lists the hub is in.</summary>
        static void Announce(Call c, Channel author, Hub hub)
        {
            var text = Regex.Replace(hub.Content ?? "", "<[^>]*>", " ").Trim();
            var told = Channels(c).Where(ch => ch.Notify.Any(n => Same(n, author.Code))).Select(ch => (ch, "InChannelHubIncome"))
                .Concat(Lists(c).Where(l => InList(c, l, hub)).SelectMany(l => l.Notify.Select(n => (ChannelOf(c, n), "HubIncome"))))
                .Where(t => t.Item1 != null && !Same(t.Item1.Code, author.Code));
            foreach (var user in told.SelectMany(t => t.Item1.Users.Select(u => (u, t.Item2))).Distinct())
                c.Host.Hub.Push(user.u, author.Name + ": " + text, user.Item2, new { HUBID = hub.Id }, author.Name, AppId);
        }

        [Method("EVENTS.HUB.ADD")]
        static object AddHub(Call c) => string.IsNullOrWhiteSpace(Param(c, "CONTENT")) ? Fail("The hub is empty.") : Post(c, Mine(c, "FOLLOWER"), "C", Param(c, "CONTENT"), null);

        [Method("EVENTS.HUB.QUOTE")]
        static object QuoteHub(Call c)
        {
            var source = Hubs(c).FirstOrDefault(h => h.Id == Param(c, "HUBID"));
            return source == null ? Fail("There is no hub " + Param(c, "HUBID") + ".") : Post(c, Mine(c, "FOLLOWER"), "Q", Param(c, "CONTENT"), source);
        }

        [Method("EVENTS.HUB.SHARE")]
        static object ShareHub(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var source = Hubs(c).FirstOrDefault(h => h.Id == Param(c, "HUBID"));
            if (source == null)
                return Fail("There is no hub " + Param(c, "HUBID") + ".");
            var original = source.Type == "S" ? SourceOf(c, source) ?? source : source;
            if (Same(original.Channel, me.Code) || Hubs(c).Any(h => h.Type == "S" && h.Source == original.Id && Same(h.Channel, me.Code)))
                return Fail("The hub is already in the channel " + me.Name + ".");
            return Post(c, me, "S", null, source);
        }

        /// <summary>Removes the channel's shares and quotes of the hub's original.</summary>
        [Method("EVENTS.HUB.UNSHARE")]
        static object UnshareHub(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var hub = Hubs(c).FirstOrDefault(h => h.Id == Param(c, "HUBID"));
            if (hub == null)
                return Fail("There is no hub " + Param(c, "HUBID") + ".");
            var original = hub.Type == "S" ? hub.Source : hub.Id;
            Hubs(c).Where(h => h.Type != "C" && h.Source == original && Same(h.Channel, me.Code)).ToList().ForEach(h => Remove(c, h));
            return Ok();
        }

        [Method("EVENTS.HUB.DELETE")]
        static object DeleteHub(Call c)
        {
            var me = Mine(c, "FOLLOWER");
            var hub = Hubs(c).FirstOrDefault(h => h.Id == Param(c, "HUBID"));
            if (hub == null || !Same(hub.Channel, me.Code))
                return Fail(hub == null ? "There is no hub " + Param(c, "HUBID") + "." : "Only " + hub.Channel + " may delete this hub.");
            Remove(c, hub);
            return Ok();
        }

        /// <summary>Removes the hub with its shares, favourites and comments.</summary>
        static void Remove(Call c, Hub hub)
        {
            var gone = Hubs(c).Where(h => h == hub || h.Type == "S" && h.Source == hub.Id).Select(h => h.Id).ToHashSet();
            Hubs(c).RemoveAll(h => gone.Contains(h.Id));
            Favorites(c).RemoveAll(f => gone.Contains(f.Hub));
            Messages(c).RemoveAll(m => gone.Contains(m.ChatId));
        }

        /// <summary>Hashtags that begin with CONTENT (with or without its "#"), with the number of hubs that use each.</summary>
        [Method("EVENTS.HASHTAG.GET")]
        static object GetHashtags(Call c)
        {
            var part = "#" + (Param(c, "CONTENT") ?? "").Trim().TrimStart('#');
            var used = Hubs(c).SelectMany(h => Tags(h.Content)).ToList();
            var tags = c.Store.Section<List<string>>("hashtags").Where(t => t.StartsWith(part, StringComparison.OrdinalIgnoreCase))
                .Select(t => new { VALUE = t, USAGESQT = used.Count(u => Same(u, t)) });
            return new { SUCCESS = true, HASHTAGS = tags.ToList() };
        }
    }
}
