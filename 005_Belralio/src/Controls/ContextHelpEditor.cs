using Common.CoreStandard.Controls;

namespace Belralio.Controls
{
    /// <summary>
    /// The message editor with context help (channel and hashtag suggestions) of the post and list pages.
    /// </summary>
    public class ContextHelpEditor : ContextHelpSearchbar
    {
    }
}
