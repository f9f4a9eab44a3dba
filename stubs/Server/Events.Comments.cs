// Stands in for the product's back-end: the messages of a Belralio chat ("chatMessages", Messenger.cs) or of a hub, its comments ("messages",
// see Events.cs; CHATID is then the hub's id). A new message is pushed (MessageIncome) to the users of the chat's members, or of the hub's
// channel and of the channels that commented on it, but not to the sender's own connection; a comment also notifies the hub's channel.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static partial class Events
    {
        static Hub Commented(Call c) => Hubs(c).FirstOrDefault(h => h.Id == Param(c, "CHATID")) ?? throw new CallException(404, "There is no hub " + Param(c, "CHATID") + ".");

        static object MessageShape(Call c, Message m)
        {
            var channel = ChannelOf(c, m.Channel);
            return new { ID = m.Id, CHATID = m.ChatId, CONTENT = m.Content, CHANNEL = m.Channel, CHANNELNAME = channel?.Name, ICON = channel?.Icon, COLOR = channel?.Color, USERID = m.UserId, TIMESTAMP = m.Time };
        }

        /// <summary>The messages of the chat (the channel must be a member) or of the hub that CHATID names, and the channels told of a new one.</summary>
        static (List<Message> Messages, string Id, Hub Hub, List<string> Told) Thread(Call c, Channel me)
        {
            if (ChatOf(c, me) is { } chat)
                return (ChatMessages(c), chat.Id, null, chat.Members);
            var hub = Commented(c);
            return (Messages(c), hub.Id, hub, Messages(c).Where(m => m.ChatId == hub.Id).Select(m => m.Channel).Append(hub.Channel).ToList());
        }

        static object Comments(Call c, bool next)
        {
            var thread = Thread(c, Mine(c, "CHANNELCODE"));
            var page = Page(c, thread.Messages.Where(m => m.ChatId == thread.Id), m => m.Time, next);
            return new { SUCCESS = true, MESSAGES = page.Select(m => MessageShape(c, m)).ToList(), PAGESIZE = PageSize(c) };
        }

        [Method("MESSANGER.MESSAGE.GETNEXT")]
        static object CommentsNext(Call c) => Comments(c, true);

        [Method("MESSANGER.MESSAGE.GETPREVIOUS")]
        static object CommentsPrevious(Call c) => Comments(c, false);

        [Method("MESSANGER.MESSAGE.SR.ADD")]
        static object AddComment(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var thread = Thread(c, me);
            if (string.IsNullOrWhiteSpace(Param(c, "CONTENT")))
                return Fail("The message is empty.");
            var message = Say(c, thread.Messages, thread.Id, me, Param(c, "CONTENT"));
            Tell(c, message, thread.Told);
            if (thread.Hub != null && !Same(thread.Hub.Channel, me.Code))
                AddNotice(c, thread.Hub.Channel, me, "commented on your hub: " + message.Content, new { HUBID = thread.Hub.Id });
            return new { SUCCESS = true, MESSAGE = MessageShape(c, message) };
        }

        static Message Say(Call c, List<Message> messages, string chatId, Channel from, string content, DateTime? time = null)
        {
            var message = new Message { Id = NewId(c, "m", Messages(c).Concat(ChatMessages(c)).Select(m => m.Id)), ChatId = chatId, Channel = from.Code,
                UserId = from.Users.Contains(c.User.Id) ? c.User.Id : null, Content = content, Time = time ?? DateTime.UtcNow };
            messages.Add(message);
            return message;
        }

        /// <summary>Pushes the message to the users of the channels: a bot's answer (with its command result) to all, another message not to the caller's connection.</summary>
        static void Tell(Call c, Message m, IEnumerable<string> channels, string commandResult = null)
        {
            var from = ChannelOf(c, m.Channel);
            var payload = new Dictionary<string, object> { ["CHATID"] = m.ChatId, ["TIMESTAMP"] = m.Time, ["MESSAGEID"] = m.Id, ["MESSAGE"] = m.Content,
                ["CHANNELCODE"] = from.Code, ["CHANNELNAME"] = from.Name, ["ICON"] = from.Icon ?? "" };
            if (commandResult != null)
                payload["COMMANDRESULT"] = commandResult;
            foreach (var user in channels.SelectMany(code => ChannelOf(c, code)?.Users ?? new()).Distinct())
                c.Host.Hub.Push(user, from.Name + ": " + m.Content, "MessageIncome", payload, from.Name, AppId, commandResult == null ? c.Ticket : null);
        }
    }
}
