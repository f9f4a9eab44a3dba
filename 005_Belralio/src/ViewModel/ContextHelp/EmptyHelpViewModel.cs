/*
 * A context-help model that offers no suggestions: GetSuggestionsInner completes with an empty
 * list whatever the text. Its GetValue and SearchCondition repeat ChannelHelpViewModel's rules.
 * GetValue returns a channel tag's code, and SearchCondition rejects blank text, single characters
 * and, with CheckFirstTag on, text starting with "@@".
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class EmptyHelpViewModel : ContextHelpViewModelBase
    {
        public bool CheckFirstTag { get; set; }

        public EmptyHelpViewModel()
        {
            CheckFirstTag = true;
        }

        public override string GetValue(object item)
        {
            var channelTag = item as ChannelTag;
            if (channelTag == null)
            {
                return string.Empty;
            }

            return channelTag.Code;
        }

        public override bool SearchCondition(string messageText)
        {
            if (string.IsNullOrWhiteSpace(messageText))
            {
                return false;
            }

            if (CheckFirstTag)
            {
                if (messageText.StartsWith("@@"))
                {
                    return false;
                }

                return messageText.Length != 1;
            }

            return messageText.Length != 1;
        }

        public override Task<List<object>> GetSuggestionsInner(string messageText)
        {
            // Returns an empty list rather than null, and makes no repository call.
            return Task.FromResult(new List<object>());
        }
    }
}
