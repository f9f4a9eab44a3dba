/*
 * Loads notifications for the channel in Settings.CurrentChannelCode, asking the notifications
 * repository for a page before or after a given time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;

namespace Belralio.ViewModel
{
    public class NotificationsViewModel : TimelineViewModelBase<Notification>
    {
        public NotificationsViewModel()
        {
            Title = BelralioResources.Notifications;
        }

        protected override async Task<IEnumerable<Notification>> LoadPrevious(DateTime dateTime)
        {
            var notificationsRequestResult = await NotificationsRepository.GetPreviousNotifications(Settings.CurrentChannelCode, dateTime);
            if (notificationsRequestResult.Notifications != null)
            {
                // A page size of 0 is taken as unknown and assumes more data; otherwise only a
                // full page means more may follow. For example, PageSize 20 with 20 items keeps
                // paging, and PageSize 20 with 7 items stops. HasMoreData stays unchanged when
                // Notifications is null.
                HasMoreData = notificationsRequestResult.PageSize == 0 || notificationsRequestResult.PageSize == notificationsRequestResult.Notifications.Count;
            }
            return notificationsRequestResult.Notifications;
        }

        protected override async Task<IEnumerable<Notification>> LoadNext(DateTime dateTime)
        {
            var notificationsRequestResult =
                await NotificationsRepository.GetNextNotifications(Settings.CurrentChannelCode, dateTime);

            // Unlike LoadPrevious, this never updates HasMoreData.
            return notificationsRequestResult.Notifications;
        }

        /// <summary>
        /// Every instance equals any other, and all of them share hash code 0.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NotificationsViewModel;
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }
}
