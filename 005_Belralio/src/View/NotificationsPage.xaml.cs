/*
 * Shows the notifications list for a NotificationsViewModel and supplies the page's tips. The
 * constructor binds the list header to the view model, and loading refreshes the elements
 * asynchronously. The list's message subscription follows the page's visibility: it subscribes on
 * appearing and unsubscribes on disappearing. The tips key and the tip list override base-class
 * members.
 */
using Common.CoreStandard.ViewModel;
using Belralio.ViewModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : NotificationsPageXaml
    {
       public NotificationsPage()
        {
            InitializeComponent();
            // The header gets the view model as its binding context only when it is a View; any
            // other header is left as it is.
            if (NotificationsList.Header is Xamarin.Forms.View notificationsHeader)
            {
                notificationsHeader.BindingContext = ViewModel;
            }
        }

        /// <summary>
        /// The refresh is awaited after base loading. Because the method is async void, an
        /// exception from the refresh is not passed back to a caller.
        /// </summary>
        protected override async void OnLoaded()
        {
            base.OnLoaded();
            await ViewModel.RefreshElements();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the unsubscribe in OnDisappearing, so the list handles messages only
            // while the page is shown.
            NotificationsList.SubscribeMessages();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NotificationsList.UnsubscribeMessages();
        }

        protected override string TipsKey
        {
            get { return "notificationspage"; }
        }

        protected override List<MainBaseContentPage.TipInfo> Tips
        {
            get
            {
                // A new list is built each time the property is read.
                return new List<MainBaseContentPage.TipInfo>
               {
                   new MainBaseContentPage.TipInfo{Title = Belralio.Resources.BelralioResources.YourSubscriptionsCaps, Description = Belralio.Resources.BelralioResources.YourSubscriptionsInfo},
                   new MainBaseContentPage.TipInfo{Title = Belralio.Resources.BelralioResources.FavoritesCaps, Description = Belralio.Resources.BelralioResources.FavoritesInfo},
               };
            }
        }
    }

    public class NotificationsPageXaml : BelralioContentPageBase<NotificationsViewModel>
    {
        public NotificationsPageXaml()
        {
        }
    }
}
