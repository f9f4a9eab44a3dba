/*
 * Shows notifications in a list. Selecting one, or receiving an "OpenNotification" message for
 * one, reads a hub id from its serialized parameters, sends it as "OpenHubAction" and then clears
 * the selection. When the last item scrolls into view, it asks the bound timeline view model to
 * load earlier elements, at most once every three seconds. Messages reach the handler only between
 * SubscribeMessages and UnsubscribeMessages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belralio.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Belralio.Controls
{
    public partial class NotificationListView
    {
        #region Members

        private readonly string _hubIdParameterName = "HUBID";
        /// <summary>
        /// This starts at construction time, so no load can trigger in the first three seconds
        /// after the view is created.
        /// </summary>
        private DateTime _lastDateTimeOnLoading = DateTime.Now;

        #endregion

        #region Constructor

        public NotificationListView() : base(ListViewCachingStrategy.RetainElement)
        {
            InitializeComponent();
        }

        public void SubscribeMessages()
        {
            MessagingCenter.Subscribe<Model.Notification>(this, "OpenNotification",
                sender =>
                {
                    // The message's sender is the notification itself, wrapped as the selected
                    // item so it follows the same path as a tap.
                    notificationListOnItemSelected(sender, new SelectedItemChangedEventArgs(sender));
                });
        }

        public void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<Model.Notification>(this, "OpenNotification");
        }

        #endregion

        #region Private

        private void notificationListOnItemSelected(object sender, SelectedItemChangedEventArgs arguments)
        {
            // A null selection or an item of any other type only clears the selection.
            if (!(arguments.SelectedItem is Model.Notification notification))
            {
                SelectedItem = null;
                return;
            }

            var payload = Common.CoreStandard.Helpers.SerializationHelper.Deserialize<Dictionary<string, object>>(notification.Parameters);
            
            if (payload.TryGetValue("Payload", out var payloadValue))
            {
                // If the value is a NotificationPayload holding a dictionary, that dictionary is
                // used. Otherwise the value is round-tripped through JSON into a dictionary, using
                // the date converter.
                var parameters = (payloadValue as Common.CoreStandard.Interfaces.NotificationPayload)?.Payload as Dictionary<string, object> ?? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(payloadValue), new Common.CoreStandard.Converters.JsonDateTimeConverter());

                if (parameters == null)
                {
                    SelectedItem = null;
                    return;
                }

                if (parameters.ContainsKey(_hubIdParameterName))
                {
                    // Convert.ToString turns a null value into an empty string, which the next
                    // check treats as missing.
                    var hubId = Convert.ToString(parameters[_hubIdParameterName]);

                    if (string.IsNullOrEmpty(hubId))
                    {
                        SelectedItem = null;
                        return;
                    }

                    MessagingCenter.Send(Common.CoreStandard.ApplicationBase.Current, "OpenHubAction", hubId);
                }
            }

            SelectedItem = null;
        }

        private void notificationAppearing(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {
            if (!(ItemsSource is IList source))
            {
                return;
            }
            
            // Loading runs only if more than three seconds have passed since the last load and the
            // item that appeared is the last element of the source.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3d && itemVisibilityEventArgs.Item == source[source.Count - 1])
            {
                if (!(BindingContext is TimelineViewModelBase<Model.Notification> timelineViewModelBase))
                {
                    return;
                }

                if (timelineViewModelBase.LoadPreviousElementsCommand.CanExecute(null))
                {
                    // The timestamp is set before executing, so appearances raised during the load
                    // fall inside the three-second window.
                    _lastDateTimeOnLoading = DateTime.Now;
                    BatchBegin();
                    timelineViewModelBase.LoadPreviousElementsCommand.Execute(null);
                    BatchCommit();

                    if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS only, the view scrolls to the triggering item at the end
                        // position, without animation.
                        ScrollTo(itemVisibilityEventArgs.Item, ScrollToPosition.End, false);
                    }
                }
            }
        }

        #endregion
    }
}
