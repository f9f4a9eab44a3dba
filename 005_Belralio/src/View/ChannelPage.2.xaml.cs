using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    /// <summary>
    /// Closes the generic base over ChannelViewModel so XAML can name it.
    /// </summary>
    public class ChannelPageXaml: BelralioContentPageBase<ChannelViewModel>
    {
        public ChannelPageXaml()
        {
        }

        public ChannelPageXaml(ChannelViewModel viewModel) : base(viewModel)
        {
        }
    }
}
