// Stands in for the product's back-end: a Belralio user's notifications (EVENTS.NOTIFICATIONS.*), feedback (EVENTS.RETREIVEAPPEALS, EVENTS.SENDAPPEAL),
// reminders (REMINDERS.RETRIEVEALL) and channel avatar (EVENTS.CHANNEL.SETAVATAR). Data (data.messenger.json): "notifications" [Notice]: id, channel
// (told), header, icon, content, time, params (JSON text {"Payload": {...}} that the app acts on when tapped); "appeals" [{id, name}] (kinds of
// feedback), "appealsSent" (as sent); "reminders" [Reminder]: a user's, active or not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Events
    {
        public sealed class Notice
        {
            public int Id { get; set; }
            public string Channel { get; set; }
            public string Header { get; set; }
            public string Icon { get; set; }
            public string Content { get; set; }
            public DateTime Time { get; set; }
            public string Params { get; set; }
        }

        public sealed class Appeal
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public sealed class Reminder
        {
            public int Id { get; set; }
            public string User { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public bool AllDay { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public string Location { get; set; }
            public int MethodId { get; set; }
            public int MinutesBefore { get; set; }
            public bool Active { get; set; }
        }

        static List<Notice> Notices(Call c) => c.Store.Section<List<Notice>>("notifications");

        static void AddNotice(Call c, string channel, Channel from, string content, object payload) => Notices(c).Add(new Notice
        {
            Id = Notices(c).Select(n => n.Id).DefaultIfEmpty().Max() + 1, Channel = channel, Header = from.Name, Icon = from.Icon, Content = content,
            Time = DateTime.UtcNow, Params = Json.Text(new { Payload = payload }),
        });

        static object NoticePage(Call c, bool next)
        {
            var me = Mine(c, "FOLLOWER");
            var page = Page(c, Notices(c).Where(n => Same(n.Channel, me.Code)), n => n.Time, next);
            return new { SUCCESS = true, NOTIFICATIONS = page.Select(n => new { ID = n.Id, CONTENT = n.Content, ICON = n.Icon, HEADER = n.Header, TIMESTAMP = n.Time, PARAMS = n.Params }).ToList(), PAGESIZE = PageSize(c) };
        }

        [Method("EVENTS.NOTIFICATIONS.GET.NEXT")]
        static object NoticesNext(Call c) => NoticePage(c, true);

        [Method("EVENTS.NOTIFICATIONS.GET.PREV")]
        static object NoticesPrevious(Call c) => NoticePage(c, false);

        [Method("EVENTS.RETREIVEAPPEALS")]
        static object Appeals(Call c) => c.Store.Section<List<Appeal>>("appeals").Select(a => new { ID = a.Id, NAME = a.Name }).ToList();

        [Method("EVENTS.SENDAPPEAL")]
        static object SendAppeal(Call c)
        {
            if (!c.Store.Section<List<Appeal>>("appeals").Any(a => a.Id.ToString() == Param(c, "MESSAGETYPE")) || string.IsNullOrWhiteSpace(Param(c, "MESSAGETEXT")))
                return Fail("Choose the kind of message and write it.");
            var sent = (JsonObject)c.Params.DeepClone();
            sent["USER"] = c.User.Id;
            sent["TIME"] = DateTime.UtcNow;
            c.Store.Section<List<JsonObject>>("appealsSent").Add(sent);
            return Ok();
        }

        [Method("REMINDERS.RETRIEVEALL")]
        static object Reminders(Call c)
        {
            var mine = c.Store.Section<List<Reminder>>("reminders").Where(r => r.User == c.User.Id)
                .ToLookup(r => r.Active, r => new { r.Id, r.Name, r.Description, r.AllDay, r.Start, r.End, r.Location, r.MethodId, r.MinutesBefore });
            return new { SUCCESS = true, ACTIVEREMINDERS = mine[true].ToList(), DISABLEDREMINDERS = mine[false].ToList() };
        }

        /// <summary>The uploaded file FILENAME becomes the channel's icon, under a content name of its own.</summary>
        [Method("EVENTS.CHANNEL.SETAVATAR")]
        static object SetAvatar(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            if (Param(c, "FILENAME") is not { } name || !c.Store.Files.TryGetValue(name, out var content))
                return Fail("There is no uploaded file " + Param(c, "FILENAME") + ".");
            me.Icon = "avatar-" + me.Code.ToLowerInvariant() + "-" + c.Store.NextId() + Path.GetExtension(name);
            c.Store.Files[me.Icon] = content;
            return new { SUCCESS = true, IMAGECODE = me.Icon };
        }
    }
}
