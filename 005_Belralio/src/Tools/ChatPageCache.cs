/*
 * Builds chat pages keyed by chat id through a lazily created single instance; a repeated id gets
 * a new page bound to the view model of the page stored before.
 */
using System.Collections.Generic;
using Belralio.View;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.Tools
{
    internal class ChatPageCache
    {
        private static Dictionary<string, Page> _cache;
        private static ChatPageCache _instance;

        public static ChatPageCache Instance
        {
            // The instance, and with it the dictionary, is created only on first access.
            get => _instance ?? (_instance = new ChatPageCache());
        }

        public Page this[ChatViewModel viewModel]
        {
            get
            {
               // For a known id the stored page's binding context replaces the passed view model,
               // so that model's state carries over.
               if (_cache.TryGetValue(viewModel.ChatId, out var page)) viewModel = (ChatViewModel)page.BindingContext;
               page = new SignalRChatPage(viewModel);
               _cache[viewModel.ChatId] = page;
               return page;
            }
        }

        private ChatPageCache()
        {
            _cache = new Dictionary<string, Page>();
        }
    }
}
