/*
 * Loads the current channel's chat list as one unpaged block and wraps each chat in a
 * ChatViewModel. Refreshing replaces the whole list.
 */
using System;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel
{
	public class ChatsViewModel : TimelineViewModelBase<ChatViewModel>
    {
        /// <summary>
        /// Returns at once when a load is already running. CanRefresh is read before the Busy scope
        /// begins, and a refused refresh still enters and leaves that scope. LastRefresh moves
        /// forward only after the elements are replaced.
        /// </summary>
        public override async Task RefreshElements()
        {
            if (IsBusy) return;
            var canRefresh = CanRefresh;

            using (new Common.CoreStandard.ViewModel.Busy(this))
            {
                if (!canRefresh) return;
                ResetElements(await LoadPrevious(GetFirstKeyValue()));
                LastRefresh = DateTime.Now;
            }
        }

        /// <summary>
        /// The date argument is ignored, and all chats of the current channel are fetched. A null
        /// result or a null chat list yields an empty list.
        /// </summary>
        protected override async Task<System.Collections.Generic.IEnumerable<ChatViewModel>> LoadPrevious(DateTime value)
        {
            var result = await ChatRepository.GetChats(Settings.CurrentChannelCode);
            if(result?.Chats == null)
                return new System.Collections.Generic.List<ChatViewModel>();
            return getViewModels(result.Chats);
        }

        /// <summary>
        /// Always completes with an empty list, so there is never a further page of chats.
        /// </summary>
        protected override Task<System.Collections.Generic.IEnumerable<ChatViewModel>> LoadNext(DateTime value)
        {
            return Task.Run(() => new System.Collections.Generic.List<ChatViewModel>() as System.Collections.Generic.IEnumerable<ChatViewModel>);
        }

        private static System.Collections.Generic.IEnumerable<ChatViewModel> getViewModels(System.Collections.Generic.IEnumerable<Chat> channels)
        {
            var results = new System.Collections.Generic.List<ChatViewModel>();
            // A null sequence is treated as empty, and each chat produces one ChatViewModel in the
            // same order.
            foreach (var channel in channels??new System.Collections.Generic.List<Chat>())
                results.Add(new ChatViewModel(channel));
            return results;
        }

    }
}
