using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Entry used for passwords and scanned codes; the base of the apps' form entries.
	/// </summary>
	public class ExtendedEntry : Entry
	{
	}
}
