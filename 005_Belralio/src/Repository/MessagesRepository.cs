/*
 * Reads pages of chat messages at a given time, sends and deletes messages, and runs bot commands
 * through WebServiceHelper.Execute. Send and TryExecuteCommand only forward their arguments to the
 * variants whose names end in SignalR. Those variants call the remote methods whose names contain
 * SR, so a caller using either name reaches the same request.
 */
using System;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Belralio.Model;
using Belralio.Model.Messanger;

namespace Belralio.Repository
{
    public static class MessagesRepository
    {
        /// <summary>
        /// Takes the same fields as GetPrevious; only the remote method name differs.
        /// </summary>
        public static Task<MessagesRequestResult> GetNext(string currentChannelCode, string chatId, DateTime time)
        {
            return WebServiceHelper.Execute<MessagesRequestResult>("MESSANGER.MESSAGE.GETNEXT",
                new
                {
                    TIME = time,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    CHATID = chatId
                });
        }

        public static Task<MessagesRequestResult> GetPrevious(string currentChannelCode, string chatId, DateTime time)
        {
            return WebServiceHelper.Execute<MessagesRequestResult>("MESSANGER.MESSAGE.GETPREVIOUS",
                new
                {
                    TIME = time,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    CHATID = chatId
                });
        }

        /// <summary>
        /// Delegates with identical arguments, so any change to SendSignalR also changes what Send
        /// does.
        /// </summary>
        public static Task<AddMessageResult> Send(string currentChannelCode, string chatId, string content)
        {
            return SendSignalR(currentChannelCode, chatId, content);
        }

        public static Task<AddMessageResult> SendSignalR(string currentChannelCode, string chatId, string content)
        {
            return WebServiceHelper.Execute<AddMessageResult>("MESSANGER.MESSAGE.SR.ADD",
                new
                {
                    CONTENT = content,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    CHATID = chatId
                });
        }

        /// <summary>
        /// Needs the chat id and the message id but no channel code.
        /// </summary>
        public static Task<RequestResult> DeleteMessage(string chatId, string messageId)
        {
            return WebServiceHelper.Execute<RequestResult>("MESSANGER.MESSAGE.DELETE",
                new
                {
                    CHATID = chatId,
                    MESSAGEID = messageId
                });
        }

        /// <summary>
        /// Forwards unchanged to TryExecuteCommandSignalR, the same way Send forwards to
        /// SendSignalR.
        /// </summary>
        public static Task<CommandRequestResult> TryExecuteCommand(string currentChannelCode, string botChannelCode, string commandCode, string chatId, string content)
        {
            return TryExecuteCommandSignalR(currentChannelCode, botChannelCode, commandCode, chatId, content);
        }

        /// <summary>
        /// Uppercases both channel codes, but sends COMMANDCODE, CHATID and CONTENT exactly as
        /// given.
        /// </summary>
        public static Task<CommandRequestResult> TryExecuteCommandSignalR(string currentChannelCode, string botChannelCode, string commandCode, string chatId, string content)
        {
            return WebServiceHelper.Execute<CommandRequestResult>("MESSANGER.BOT.COMMAND.SR.EXEC",
                new
                {
                    CONTENT = content,
                    CHANNELCODE = (currentChannelCode?.ToUpper()),
                    BOTCHANNELCODE = (botChannelCode?.ToUpper()),
                    COMMANDCODE = commandCode,
                    CHATID = chatId
                });
        }

        /// <summary>
        /// Needs only the chat id and returns the same CommandRequestResult type as command
        /// execution.
        /// </summary>
        public static Task<CommandRequestResult> RetrieveLastCommandResult(string chatId)
        {
            return WebServiceHelper.Execute<CommandRequestResult>("MESSANGER.BOT.COMMAND.LAST",
                new
                {
                    CHATID = chatId
                });
        }
    }
}
