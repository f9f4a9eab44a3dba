/*
 * Wraps chat and channel operations as calls to WebServiceHelper.Execute, each naming a remote
 * method string and passing an anonymous object of uppercase-named values. The class keeps no
 * state, and every method returns the helper's task directly, so the caller awaits it and sees its
 * result or failure. Channel codes are uppercased through a null-conditional call, so a null code
 * is sent as null instead of throwing. Chat ids, themes and member lists are sent unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Belralio.Model;

namespace Belralio.Repository
{
    public static class ChatRepository
    {
        /// <summary>
        /// Reads the chats of one channel; for example the code "abc" goes out as CHANNELCODE
        /// "ABC".
        /// </summary>
        public static Task<ChatsRequestResult> GetChats(string currentChannelCode)
        {
            return
                WebServiceHelper.Execute<ChatsRequestResult>("MESSANGER.CHATS.RETRIEVE",
                    new
                    {
                        CHANNELCODE = (currentChannelCode?.ToUpper())
                    });
        }

        /// <summary>
        /// Sends COUNT and SEARCHSTRING as given. No check is made on a zero or negative count or
        /// on a null search string before the request.
        /// </summary>
        public static Task<ChannelsRequestResult> GetChannels(string currentChannelCode, int count, string searchString)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("MESSANGER.CHANNELS.GET",
                new
                {
                    COUNT = count,
                    SEARCHSTRING = searchString,
                    CHANNELCODE = (currentChannelCode?.ToUpper())
                });
        }

        /// <summary>
        /// Sends the member list unchanged, without uppercasing its entries, and passes the dialog
        /// flag straight through as ISDIALOG.
        /// </summary>
        public static Task<AddChatResult> CreateChat(string currentChannelCode, string theme,
            List<string> members, bool isDialog)
        {
            return WebServiceHelper.Execute<AddChatResult>("MESSANGER.CHATS.ADD",
                new
                {
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    THEME = theme,
                    MEMBERS = members,
                    ISDIALOG = isDialog
                });
        }

        /// <summary>
        /// Unlike most methods here, sends no channel code, only the chat id and the new theme.
        /// </summary>
        public static Task<RequestResult> ChangeTheme(string chatId, string theme)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHAT.CHANGETHEME",
                new
                {
                    CHATID = chatId,
                    THEME = theme
                });
        }
        
        /// <summary>
        /// Takes the chat id before the channel code, the reverse of the order in
        /// SubscribeNotifications and most later methods. Two positional string arguments in the
        /// wrong order would still compile.
        /// </summary>
        public static Task<RequestResult> LeaveChat(string chatId, string currentChannelCode)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHAT.LEAVE",
                new
                {
                    CHATID = chatId,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                });
        }
        
        /// <summary>
        /// Pairs with UnSubscribeNotifications. Both send the same two fields and differ only in
        /// the remote method name.
        /// </summary>
        public static Task<RequestResult> SubscribeNotifications(string currentChannelCode, string chatId)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHAT.NOTIFY",
                new
                {
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    CHATID = chatId
                });
        }
        
        public static Task<RequestResult> UnSubscribeNotifications(string currentChannelCode, string chatId)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHAT.UNNOTIFY",
                new
                {
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    CHATID = chatId
                });
        }
        
        /// <summary>
        /// Sends the given member list unchanged; nothing on the client merges it with a current
        /// membership.
        /// </summary>
        public static Task<RequestResult> ChangeMembers(string currentChannelCode, string chatId, List<string> members)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHATS.CHANGEMEMBERS",
                new
                {
                    CHATID = chatId,
                    MEMBERS = members,
                    CHANNELCODE = (currentChannelCode?.ToUpper())
                });
        }
        
        /// <summary>
        /// Sends the chat id with the uppercased channel code and returns only the shared
        /// RequestResult.
        /// </summary>
        public static Task<RequestResult> DeleteChat(string currentChannelCode, string chatId)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHAT.DELETE",
                new
                {
                    CHATID = chatId,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                });
        }
        
        /// <summary>
        /// Pairs with ExitChat. Both send the same fields to different remote methods.
        /// </summary>
        public static Task<RequestResult> EnterChat(string currentChannelCode, string chatId)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHAT.ENTER",
                new
                {
                    CHATID = chatId,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                });
        }
        
        public static Task<RequestResult> ExitChat(string currentChannelCode, string chatId)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.CHAT.EXIT",
                new
                {
                    CHATID = chatId,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                });
        }



        /// <summary>
        /// Uppercases the current channel code and the bot channel code separately, so either one
        /// can be null without the other being affected.
        /// </summary>
        public static Task<CommandInfoRequestResult> RetrieveCommands(string currentChannelCode, string botChannelCode)
        {
            return WebServiceHelper.Execute<CommandInfoRequestResult>("MESSANGER.BOT.COMMAND.GET",
                new
                {
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    BOTCHANNELCODE = (botChannelCode?.ToUpper()),
                });
        }

        /// <summary>
        /// Sends the code under FOLLOWER instead of CHANNELCODE, yet returns the same
        /// ChannelsRequestResult type as GetChannels.
        /// </summary>
        public static Task<ChannelsRequestResult> GetFollowing(string channelFollower)
        {
            return WebServiceHelper.Execute<ChannelsRequestResult>("MESSANGER.CHANNELS.GETF",
                new
                {
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }
    }
}
