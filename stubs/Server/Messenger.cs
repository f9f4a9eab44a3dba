// Stands in for the product's back-end: Belralio's messenger (MESSANGER.CHATS.*, MESSANGER.CHAT.*, MESSANGER.CHANNELS.*, MESSANGER.MESSAGE.DELETE;
// reading and sending messages in Events.Comments.cs, bots in Messenger.Bots.cs). Data (data.messenger.json): "chats" [Chat]: id, theme
// (none for a dialog), icon, initiator, isDialog, members and notify (channel codes), time (created); "chatMessages" [Message] (Events.cs).
// Only channels that may chat (messaging) take part. Chats are listed by the time of their last message (or creation), newest first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Server
{
    public static partial class Events
    {
        public sealed class Chat
        {
            public string Id { get; set; }
            public string Theme { get; set; }
            public string Icon { get; set; }
            public string Initiator { get; set; }
            public bool IsDialog { get; set; }
            public List<string> Members { get; set; } = new();
            public List<string> Notify { get; set; } = new();
            public DateTime Time { get; set; }
        }

        static List<Chat> Chats(Call c) => c.Store.Section<List<Chat>>("chats");
        static List<Message> ChatMessages(Call c) => c.Store.Section<List<Message>>("chatMessages");

        static bool Member(Chat chat, Channel channel) => chat.Members.Any(m => Same(m, channel.Code));

        /// <summary>The chat that CHATID names (null: none), of which the channel (none given: one of the user's) must be a member.</summary>
        static Chat ChatOf(Call c, Channel me = null)
        {
            var chat = Chats(c).FirstOrDefault(ch => ch.Id == Param(c, "CHATID"));
            if (chat != null && !(me != null ? Member(chat, me) : Channels(c).Any(ch => ch.Users.Contains(c.User.Id) && Member(chat, ch))))
                throw new CallException(403, "You are not a member of the chat " + chat.Id + ".");
            return chat;
        }

        static Chat MyChat(Call c, Channel me = null) => ChatOf(c, me) ?? throw new CallException(404, "There is no chat " + Param(c, "CHATID") + ".");

        /// <summary>The channels the parameter names, each of which must exist and may chat (null: one does not).</summary>
        static List<Channel> Chatting(Call c, string name)
        {
            var channels = (c.Params?[name]?.Deserialize<List<string>>() ?? new()).Select(code => ChannelOf(c, code)).ToList();
            return channels.All(ch => ch?.Messaging == true) ? channels.DistinctBy(ch => ch.Code).ToList() : null;
        }

        static Message Last(Call c, Chat chat) => ChatMessages(c).Where(m => m.ChatId == chat.Id).MaxBy(m => m.Time);

        /// <summary>The chat as the channel sees it: its own NOTIFY, the last message's text and time (no LMTS when there is none).</summary>
        static Dictionary<string, object> ChatShape(Call c, Chat chat, Channel viewer)
        {
            var last = Last(c, chat);
            var members = chat.Members.Select(code => ChannelOf(c, code)).Where(ch => ch != null).Select(ch => new { CHANNEL = ch.Code, CHANNELNAME = ch.Name, ICON = ch.Icon, ISBOT = ch.IsBot });
            var shape = new Dictionary<string, object>
            {
                ["ID"] = chat.Id, ["THEME"] = chat.Theme ?? "", ["ICON"] = chat.Icon, ["ICHANNEL"] = chat.Initiator, ["LMESSAGE"] = last?.Content,
                ["NOTIFY"] = chat.Notify.Any(n => Same(n, viewer.Code)), ["ISDIALOG"] = chat.IsDialog, ["MEMBERS"] = new { CHATMEMBERS = members.ToList() },
            };
            if (last != null)
                shape["LMTS"] = last.Time;
            return shape;
        }

        [Method("MESSANGER.CHATS.RETRIEVE")]
        static object RetrieveChats(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var chats = Chats(c).Where(ch => Member(ch, me)).OrderByDescending(ch => Last(c, ch)?.Time ?? ch.Time);
            return new { SUCCESS = true, CHATS = chats.Select(ch => ChatShape(c, ch, me)).ToList() };
        }

        /// <summary>A dialog with one channel (the one there is, if any) or a group with a theme; MEMBERS leave out the creator.</summary>
        [Method("MESSANGER.CHATS.ADD")]
        static object AddChat(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var members = Chatting(c, "MEMBERS")?.Where(ch => ch != me).ToList();
            var dialog = Param(c, "ISDIALOG") == "true";
            var theme = Param(c, "THEME")?.Trim();
            if (!me.Messaging || members == null)
                return Fail("Only channels that may chat take part in chats.");
            if (members.Count == 0 || dialog && members.Count > 1 || !dialog && string.IsNullOrEmpty(theme))
                return Fail(dialog ? "A dialog has one other member." : "A group needs members and a theme.");
            var chat = dialog ? Chats(c).FirstOrDefault(ch => ch.IsDialog && Member(ch, me) && Member(ch, members[0])) : null;
            if (chat == null)
            {
                var codes = members.Select(ch => ch.Code).Prepend(me.Code).ToList();
                chat = new Chat { Id = NewId(c, "ch", Chats(c).Select(ch => ch.Id)), Theme = dialog ? null : theme, Initiator = me.Code, IsDialog = dialog, Members = codes, Notify = codes.ToList(), Time = DateTime.UtcNow };
                Chats(c).Add(chat);
            }
            return new { SUCCESS = true, ID = chat.Id, CHAT = ChatShape(c, chat, me) };
        }

        /// <summary>MEMBERS is the group's whole new member list; new members are notified.</summary>
        [Method("MESSANGER.CHATS.CHANGEMEMBERS")]
        static object ChangeMembers(Call c)
        {
            var chat = MyChat(c, Mine(c, "CHANNELCODE"));
            var codes = Chatting(c, "MEMBERS")?.Select(ch => ch.Code).ToList();
            if (chat.IsDialog || codes == null || codes.Count == 0)
                return Fail(chat.IsDialog ? "The members of a dialog do not change." : "Only channels that may chat take part in chats.");
            chat.Notify = chat.Notify.Where(codes.Contains).Concat(codes.Except(chat.Members)).ToList();
            chat.Members = codes;
            return Ok();
        }

        [Method("MESSANGER.CHAT.CHANGETHEME")]
        static object ChangeTheme(Call c)
        {
            var chat = MyChat(c);
            if (chat.IsDialog || string.IsNullOrWhiteSpace(Param(c, "THEME")))
                return Fail(chat.IsDialog ? "A dialog has no theme." : "The theme is empty.");
            chat.Theme = Param(c, "THEME").Trim();
            return Ok();
        }

        static void RemoveChat(Call c, Chat chat)
        {
            Chats(c).Remove(chat);
            ChatMessages(c).RemoveAll(m => m.ChatId == chat.Id);
            BotStates(c).Remove(chat.Id);
        }

        /// <summary>A member leaves a group; the last one to leave ends it.</summary>
        [Method("MESSANGER.CHAT.LEAVE")]
        static object LeaveChat(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var chat = MyChat(c, me);
            if (chat.IsDialog)
                return Fail("A dialog cannot be left, only deleted.");
            chat.Members.RemoveAll(m => Same(m, me.Code));
            chat.Notify.RemoveAll(m => Same(m, me.Code));
            if (chat.Members.Count == 0)
                RemoveChat(c, chat);
            return Ok();
        }

        /// <summary>Either member deletes a dialog, the creator a group; with all its messages.</summary>
        [Method("MESSANGER.CHAT.DELETE")]
        static object DeleteChat(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var chat = MyChat(c, me);
            if (!chat.IsDialog && !Same(chat.Initiator, me.Code))
                return Fail("Only the creator deletes a group; you can leave it.");
            RemoveChat(c, chat);
            return Ok();
        }

        static object ChatNotify(Call c, bool on)
        {
            var me = Mine(c, "CHANNELCODE");
            var chat = MyChat(c, me);
            chat.Notify.RemoveAll(n => Same(n, me.Code));
            if (on)
                chat.Notify.Add(me.Code);
            return Ok();
        }

        [Method("MESSANGER.CHAT.NOTIFY")]
        static object NotifyChat(Call c) => ChatNotify(c, true);

        [Method("MESSANGER.CHAT.UNNOTIFY")]
        static object UnnotifyChat(Call c) => ChatNotify(c, false);

        /// <summary>The channels that FOLLOWER follows and may chat with, all at once.</summary>
        [Method("MESSANGER.CHANNELS.GETF")]
        static object ChatFollowing(Call c)
        {
            var me = Mine(c, "FOLLOWER");
            return ChannelList(c, me.Follows.Select(code => ChannelOf(c, code)).Where(ch => ch?.Messaging == true), me, 0);
        }

        /// <summary>The other channels that may chat whose code or name holds SEARCHSTRING, by name, from the offset COUNT.</summary>
        [Method("MESSANGER.CHANNELS.GET")]
        static object ChatChannels(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var text = Param(c, "SEARCHSTRING")?.Trim().TrimStart('@') ?? "";
            int.TryParse(Param(c, "COUNT"), out var offset);
            var found = Channels(c).Where(ch => ch.Messaging && ch != me && (ch.Code.Contains(text, StringComparison.OrdinalIgnoreCase) || ch.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) == true));
            return ChannelList(c, found.OrderBy(ch => ch.Name).Skip(offset).Take(PageSize(c)), me, PageSize(c));
        }

        /// <summary>The author deletes a message of a chat.</summary>
        [Method("MESSANGER.MESSAGE.DELETE")]
        static object DeleteMessage(Call c)
        {
            var chat = MyChat(c);
            var message = ChatMessages(c).FirstOrDefault(m => m.ChatId == chat.Id && m.Id == Param(c, "MESSAGEID"));
            if (message == null || message.UserId != c.User.Id)
                return Fail(message == null ? "There is no such message." : "Only its author deletes a message.");
            ChatMessages(c).Remove(message);
            return Ok();
        }
    }
}
