/*
 * Suggests hashtags for the last word of a message. The text is split on spaces and line breaks,
 * the last word is checked and sent to HubsRepository, and matching hashtags come back most-used
 * first. GetValue gives a chosen hashtag's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class HashtagHelpViewModel : ContextHelpViewModelBase
    {
        public bool CheckPoundSignStart { get; set; }

        public HashtagHelpViewModel()
        {
            CheckPoundSignStart = true;
        }

        public override string GetValue(object item)
        {
            var hashTag = item as HashTag;
            if (hashTag == null)
            {
                return string.Empty;
            }

            return hashTag.Value;
        }

        public async override Task<List<object>> GetSuggestionsInner(string messageText)
        {
            var splitted = messageText.Split(new[] { ' ', '\r', '\n' });
            if (splitted.Count() == 0)
            {
                return null;
            }

            // For "hi #ca" the last word is "#ca"; text ending in a space or line break gives an
            // empty last word.
            var lastWord = splitted.Last();
            if (CheckPoundSignStart)
            {
                // The word needs a leading "#", at least one more character and no second "#":
                // "#c" passes, while "#" and "##c" fail. With CheckPoundSignStart off, any last
                // word, even an empty one, is looked up.
                if (!lastWord.StartsWith("#") || lastWord.StartsWith("##") || lastWord.Length == 1)
                {
                    return null;
                }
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
