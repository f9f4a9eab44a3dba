/*
 * Suggests channel tags for the text typed in a message. SearchCondition decides whether the text
 * qualifies. GetSuggestionsInner then asks ChannelsRepository for tags matching the whole text and
 * returns them most-followed first, or null when the text is rejected or nothing comes back.
 * GetValue turns a chosen tag into its code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class ChannelHelpViewModel : ContextHelpViewModelBase
    {
        public bool CheckFirstTag { get; set; }

        public ChannelHelpViewModel()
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

        public async override Task<List<object>> GetSuggestionsInner(string messageText)
        {
            if (!SearchCondition(messageText))
            {
                return null;
            }

            var channelTagsRequestResult = await ChannelsRepository.GetChannelTags(messageText);

            if (channelTagsRequestResult?.Tags == null || !channelTagsRequestResult.Tags.Any())
            {
                return null;
            }

            return new List<object>(channelTagsRequestResult.Tags.OrderByDescending(tag => tag.Following));
        }
    }
}
