/*
 * Holds a chat participant's code, name, icon and bot flag for display, copied from a ChatChannel.
 * Only TapCommand raises change notification, so later changes to the other properties do not
 * reach bindings.
 */
using Common.CoreStandard.ViewModel;
using Belralio.Model;
using Xamarin.Forms;
using Common.CoreStandard.Helpers;

namespace Belralio.ViewModel
{
	public class ChatMemberViewModel :BaseViewModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Computed from Icon on every read, with no fallback image for an empty icon.
        /// </summary>
        public string IconUrl => Icon.GetContentFileUrl();
        public bool IsBot { get; set; }

        private Command _tapCommand;
        public Command TapCommand
        {
            get => _tapCommand;
            set => SetPropertyChanged(ref _tapCommand, value);
        }

        public ChatMemberViewModel()
        {
        }
        public ChatMemberViewModel(ChatChannel channel)
        {
            Code = channel.Code;
            Name = channel.Name;
            Icon = channel.Icon;
            IsBot = channel.IsBot;
        }
    }
}
