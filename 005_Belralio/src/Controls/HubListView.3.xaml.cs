using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Belralio.Controls
{
	[XamlFilePath("Controls\\HubListView.xaml")]
	public partial class HubListView : Xamarin.Forms.ListView
	{
	}
}
