namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Search bar with its suggestions above the entry, for message entries at the bottom of a page.
	/// </summary>
	public class ContextHelpSearchbarReversed : ContextHelpSearchbar
	{
		public ContextHelpSearchbarReversed() : base(true)
		{
		}
	}
}
