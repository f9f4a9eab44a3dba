using System.Linq;
using Common.CoreStandard.Interfaces;
using Xamarin.Forms;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Master/detail shell; while shown it receives the incoming notification payloads.
    /// </summary>
    public class BaseMasterDetailPage : MasterDetailPage, ISubscriber
    {
        private const string IncomingPayloadReceived = "IncomingPayloadReceived";

        public virtual void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived);
        }

        protected virtual void OnIncomingPayload(NotificationPayload payload)
        {
        }

        /// <summary>
        /// Closes the menu and pushes the page onto the detail stack, unless it, or a page with an equal binding context,
        /// is already on top.
        /// </summary>
        protected void NavigateToPage(Page page)
        {
            IsPresented = false;
            var navigation = Detail?.Navigation;
            var currentPage = navigation?.NavigationStack.LastOrDefault();
            if (navigation == null || currentPage == page || currentPage?.BindingContext != null && currentPage.BindingContext.Equals(page.BindingContext))
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () => await navigation.PushAsync(page));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived);
            MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived, (sender, payload) => OnIncomingPayload(payload));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, IncomingPayloadReceived);
        }
    }
}
