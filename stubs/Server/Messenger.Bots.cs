// Stands in for the product's back-end: Belralio's chat bots (MESSANGER.BOT.*). Data (data.messenger.json): "bots" [Bot]: channel (a channel
// with isBot), commands [{code, description, row, column (0: off the button grid), arguments, ask, type, options, answer}]. A command with an
// argument, or with nothing to ask, is answered at once (answer: {0} the argument, {commands} the command list); one without asks (type " "
// text, "I" whole number, "D" number, "B" barcode; options: answer buttons) and the next plain text answers it, if it fits the type.
// Each answer is a message of the bot in the chat; the bot's last state per chat is kept in "botStates".
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Server
{
    public static partial class Events
    {
        public sealed class Bot
        {
            public string Channel { get; set; }
            public List<BotCommand> Commands { get; set; } = new();
        }

        public sealed class BotCommand
        {
            public string Code { get; set; }
            public string Description { get; set; }
            public int Row { get; set; }
            public int Column { get; set; }
            public List<string> Arguments { get; set; }
            public string Ask { get; set; }
            public string Type { get; set; }
            public List<List<string>> Options { get; set; }
            public string Answer { get; set; }
        }

        public sealed class BotState
        {
            public string Asked { get; set; }
            public Dictionary<string, object> Last { get; set; }
        }

        static Bot BotOf(Call c) => c.Store.Section<List<Bot>>("bots").FirstOrDefault(b => Same(b.Channel, Param(c, "BOTCHANNELCODE")))
            ?? throw new CallException(404, Param(c, "BOTCHANNELCODE") + " is not a bot.");

        static Dictionary<string, BotState> BotStates(Call c) => c.Store.Section<Dictionary<string, BotState>>("botStates");

        static bool Fits(string type, string text) => type switch
        {
            "I" => int.TryParse(text, out _),
            "D" => decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out _),
            _ => true,
        };

        [Method("MESSANGER.BOT.COMMAND.GET")]
        static object BotCommands(Call c)
        {
            Mine(c, "CHANNELCODE");
            return new { COMMANDS = BotOf(c).Commands.Select(b => new { CODE = b.Code, DESCRIPTION = b.Description, ROW = b.Row, COLUMN = b.Column, ARGUMENTS = b.Arguments }).ToList() };
        }

        /// <summary>"/code argument" runs a command (COMMANDCODE code); plain text (no COMMANDCODE) answers the bot's question.</summary>
        [Method("MESSANGER.BOT.COMMAND.SR.EXEC")]
        static object ExecuteCommand(Call c)
        {
            var me = Mine(c, "CHANNELCODE");
            var chat = MyChat(c, me);
            var bot = BotOf(c);
            var botChannel = ChannelOf(c, bot.Channel);
            var content = Param(c, "CONTENT")?.Trim();
            if (!Member(chat, botChannel) || string.IsNullOrEmpty(content))
                return Fail(string.IsNullOrEmpty(content) ? "The message is empty." : botChannel.Name + " is not in this chat.");
            if (!BotStates(c).TryGetValue(chat.Id, out var state))
                BotStates(c)[chat.Id] = state = new BotState();
            var code = Param(c, "COMMANDCODE");
            var command = bot.Commands.FirstOrDefault(b => Same(b.Code, code ?? state.Asked));
            var argument = code == null ? content : content.Split(' ', 2).ElementAtOrDefault(1)?.Trim() ?? "";
            string answer, type = "F";
            List<List<string>> options = null;
            if (command == null)
                answer = (code == null ? "" : "I do not know /" + code + ". ") + "Send /help to see what I can do.";
            else if (command.Ask != null && (argument == "" || !Fits(command.Type, argument)))
                (answer, type, options) = ((argument == "" ? "" : "That is not a number. ") + command.Ask, command.Type, command.Options);
            else
                answer = command.Answer.Replace("{0}", argument).Replace("{commands}", string.Join(", ", bot.Commands.Select(b => "/" + b.Code)));
            state.Asked = type == "F" ? null : command.Code;
            state.Last = new Dictionary<string, object> { ["SUCCESS"] = true, ["OPTIONS"] = options, ["PLACEHOLDER"] = type == "F" ? null : command.Ask, ["MESSAGETYPE"] = type };

            var message = Say(c, ChatMessages(c), chat.Id, me, content);
            var reply = Say(c, ChatMessages(c), chat.Id, botChannel, answer, message.Time.AddMilliseconds(1));
            var result = new Dictionary<string, object>(state.Last) { ["FORWARD"] = MessageShape(c, reply) };
            Tell(c, message, chat.Members);
            Tell(c, reply, chat.Members, Json.Text(result));
            result["MESSAGE"] = MessageShape(c, message);
            return result;
        }

        /// <summary>The bot's last state in the chat (its messages are in the chat already).</summary>
        [Method("MESSANGER.BOT.COMMAND.LAST")]
        static object LastCommand(Call c) => BotStates(c).TryGetValue(MyChat(c).Id, out var state) ? state.Last : Ok();
    }
}
