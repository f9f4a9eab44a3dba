using Belralio.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.Controls
{
	public partial class HubListView : ListView
	{
	}
}
