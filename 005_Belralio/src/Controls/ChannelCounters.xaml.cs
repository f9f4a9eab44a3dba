/*
 * A Grid-based control whose child views come entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace Belralio.Controls
{
	public partial class ChannelCounters : Grid
	{
		public ChannelCounters()
		{
			// Loads the XAML layout.
			InitializeComponent();
		}
	}
}
