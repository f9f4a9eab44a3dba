using System.Linq;
using Common.CoreStandard.Controls;

namespace Belralio.Controls
{
    /// <summary>
    /// The message editor with context help (channel and hashtag suggestions) of the post and list pages.
    /// </summary>
    public class ContextHelpEditor : ContextHelpSearchbar
    {
        public ContextHelpEditor()
        {
            // The suggestions are for the word being typed, the last one, which a chosen suggestion replaces.
            TextEntry.TextChanged += async (sender, args) =>
            {
                if (ViewModel != null && ContextHelpEnabled)
                    await ViewModel.ReReadSuggestions((args.NewTextValue ?? string.Empty).Split(' ', '\r', '\n').Last());
            };
        }
    }
}
