/*
 * Chat page bound to ChatViewModel, adding nothing to the tracking inherited from
 * BelralioContentPageBase.
 */
using Belralio.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    public class SignalRChatPageXaml : BelralioContentPageBase<ChatViewModel>
    {
        #region Constructors

        /// <summary>
        /// Both constructors are protected, so only a subclass can create this page.
        /// </summary>
        protected SignalRChatPageXaml()
        {
        }

        protected SignalRChatPageXaml(ChatViewModel viewModel) : base(viewModel)
        {
        }

        #endregion
    }
}
