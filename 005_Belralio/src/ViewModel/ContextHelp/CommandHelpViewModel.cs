using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Controls;
using Belralio.Model;
using Belralio.Repository;
using Xamarin.Forms;

namespace Belralio.ViewModel.ContextHelp
{
    /// <summary>
    /// Suggests bot commands for the last word typed when that word starts with a single "/".
    /// </summary>
    public class CommandHelpViewModel : ContextHelpViewModelBase
    {
        private readonly string _botChannelCode;
        private CommandInfoRequestResult _suggestions;

        /// <summary>
        /// Null until a fetch has stored a result in _suggestions, so read it only after
        /// suggestions have been loaded.
        /// </summary>
        public List<CommandInfo> CommandInfos => _suggestions?.Commands;

        public CommandHelpViewModel(string botChannelCode)
        {
            IsSuggestionsVisible = false;
            _botChannelCode = botChannelCode;
        }

        public override string GetValue(object item)
        {
            var commandInfos = item as CommandInfo;
            if (commandInfos == null)
            {
                return string.Empty;
            }

            return commandInfos.Code;
        }

        public async override Task<List<object>> GetSuggestionsInner(string messageText)
        {
            // An empty separator array splits on whitespace, so "hi /sta" gives "/sta" as the last
            // word.
            string lastPartOfMessage = messageText.Split(new char[] { }).LastOrDefault();
            if (string.IsNullOrWhiteSpace(lastPartOfMessage) || !lastPartOfMessage.StartsWith("/") || lastPartOfMessage.StartsWith("//"))
                return null;

            // The command list is fetched once and then reused for later keystrokes; a fetch that
            // gives no list is made again on the next keystroke, and an empty list gives no
            // suggestions.
            if (_suggestions?.Commands == null)
            {
                _suggestions = await ChatRepository.RetrieveCommands(Settings.CurrentChannelCode, _botChannelCode);
                if (_suggestions?.Commands == null || !_suggestions.Commands.Any())
                {
                    return null;
                }
            }

            // Every "/" is removed, so "/sta" becomes "sta", which is matched against the start of
            // each command code.
            var commandCodePart = lastPartOfMessage.Replace("/", string.Empty);

            return new List<object>(_suggestions.Commands.Where(command => command.Code.StartsWith(commandCodePart)).OrderByDescending(command => command.Code));
        }
    }
}
