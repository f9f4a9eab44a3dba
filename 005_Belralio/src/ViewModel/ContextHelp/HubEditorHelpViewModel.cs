/*
 * Suggests either hashtags or channel tags for text in the hub editor. Blank text gives null. Text
 * starting with "#" is looked up as a hashtag through HubsRepository and returned most-used first.
 * Any other text is looked up as a channel tag through ChannelsRepository and returned
 * most-followed first. The whole text is sent, not just its last word, and GetValue maps a chosen
 * item back to a channel code or hashtag value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class HubEditorHelpViewModel : ContextHelpViewModelBase
    {
        public override string GetValue(object item)
        {
            // A channel tag gives its code and a hashtag its value.
            if (!(item is ChannelTag channelTag))
            {
                return (item as HashTag)?.Value ?? string.Empty;
            }

            return channelTag.Code;
        }

        public async override Task<List<object>> GetSuggestionsInner(string messageText)
        {
            if (string.IsNullOrWhiteSpace(messageText))
            {
                return null;
            }

            if (messageText.StartsWith("#"))
            {
                return await getHashTagSuggestions(messageText);
            }

            var channelTagsRequestResult = await ChannelsRepository.GetChannelTags(messageText);

            if (channelTagsRequestResult?.Tags == null || !channelTagsRequestResult.Tags.Any())
            {
                return null;
            }

            return new List<object>(channelTagsRequestResult.Tags.OrderByDescending(tag => tag.Following));
        }

        private async Task<List<object>> getHashTagSuggestions(string lastWord)
        {
            // The caller has already checked the leading "#", so only the "##" test can reject
            // here; a lone "#" is still looked up.
            if (!lastWord.StartsWith("#") || lastWord.StartsWith("##"))
            {
                return null;
            }

            var hashTagsRequestResult = await HubsRepository.GetHashTags(lastWord);

            if (hashTagsRequestResult?.HashTags == null || !hashTagsRequestResult.HashTags.Any())
            {
                return null;
            }

            return new List<object>(hashTagsRequestResult.HashTags.OrderByDescending(hashTag => hashTag.Count));
        }
    }
}
