/*
 * Filters incoming notification payloads for a processes list and for a process's positions list.
 * Each handler builds the expected action string from its view model, compares it with the
 * payload's action, and acts only on payloads whose TIMESTAMP is newer than the last one it
 * accepted. An accepted payload marks the view model as changed and sends a MessagingCenter
 * message keyed by type. The two static timestamps, one per handler, are shared by all calls and
 * view model instances.
 */
using Common.CoreStandard;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Tools;
using System;
using WmsStandard.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.Helpers
{
    public class NotificationPayloadWork
    {
        /// <summary>
        /// Newest TIMESTAMP accepted for process notifications; starting at DateTime.MinValue lets
        /// the first timestamped payload through.
        /// </summary>
        private static DateTime _maxProcessMessageDateTime = DateTime.MinValue;

        private static DateTime _maxItemMessageDateTime = DateTime.MinValue;

        /// <summary>
        /// Called when [incoming processes payload exec].
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="processesViewModel">The processes view model.</param>
        public static void OnIncomingProcessesPayloadExec(NotificationPayload payload, WmsStandard.ViewModel.ProcessesViewModel processesViewModel)
        {
            if (processesViewModel == null)
                return;

            // For example, a type of "IN" gives the action "NewProcessAddedIN".
            string a = Actions.NewProcessAdded + processesViewModel.Type;

            if (Text.CompareEx(payload.Action, a))
            {
                var pl = payload.Payload;

                if (pl.TryGetValue("TIMESTAMP", out object o))
                {
                    DateTime intDate = Convert.ToDateTime(o);

                    // A timestamp that is equal or older is dropped, so a repeated notification
                    // does not trigger a second refresh.
                    if (intDate <= _maxProcessMessageDateTime)
                        return;

                    _maxProcessMessageDateTime = intDate;
                    processesViewModel.ProcessesHasChanges = true;

                    MessagingCenter.Send(
                        ApplicationBase.Current, $"{Tools.Messages.NewProcessAdded}{processesViewModel.Type}");
                }
            }
        }

        /// <summary>
        /// Called when [incoming process positions payload exec].
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="processPositionsTypeViewModel">The process positions type view model.</param>
        public static void OnIncomingProcessPositionsPayloadExec(NotificationPayload payload, ProcessPositionsTypeViewModel processPositionsTypeViewModel)
        {
            if (processPositionsTypeViewModel == null)
                return;

            // The parts are joined without separators, so process type "IN" with document "42"
            // gives "NewItemAddedIN42".
            string a = Actions.NewItemAdded + processPositionsTypeViewModel.ProcessType + processPositionsTypeViewModel.DocumentId;

            if (Text.CompareEx(payload.Action, a))
            {
                var pl = payload.Payload;

                if (pl.TryGetValue("TIMESTAMP", out object o))
                {
                    DateTime intDate = Convert.ToDateTime(o);

                    if (intDate <= _maxItemMessageDateTime)
                        return;
                    _maxItemMessageDateTime = intDate;
                    processPositionsTypeViewModel.ItemsHasChanges = true;

                    // The message key uses PositionType, while the action match used ProcessType.
                    MessagingCenter.Send(
                        ApplicationBase.Current, $"{Tools.Messages.NewItemsAdded}{processPositionsTypeViewModel.PositionType}");
                }
            }
        }
    }
}
