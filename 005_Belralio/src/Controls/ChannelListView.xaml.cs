/*
 * Shows channels in a list, asks the bound ChannelListViewModel for earlier items when the last
 * row scrolls into view, and runs a channel's open command when a row is tapped.
 */
using System;
using System.Collections;
using Common.CoreStandard.Controls;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.Controls
{
    public partial class ChannelListView : ListView
    {
        public ChannelListView() : base(ListViewCachingStrategy.RetainElement)
        {
            InitializeComponent();
        }

        #region Actions
        /// <summary>
        /// Set at construction, so no earlier-items request can fire during the list's first three
        /// seconds.
        /// </summary>
        DateTime _lastDateTimeOnLoading = DateTime.Now;
        private void onChannelOnScreenAppearing(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {
            var model = BindingContext as ChannelListViewModel;
            if (model == null)
            {
                return;
            }

            var itemSource = ItemsSource as IList;
            // Example: with 20 items, only row 19 appearing can trigger loading, and only when
            // more than three seconds have passed and HasMoreData is true.
            if (itemSource == null || !((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3) || !model.HasMoreData || itemVisibilityEventArgs.Item != itemSource[itemSource.Count - 1])
            {
                return;
            }

            if (model.IsBusy) return;
            _lastDateTimeOnLoading = DateTime.Now;
            model.LoadPreviousElementsCommand.Execute(null);


            // On iOS, the row that triggered loading is scrolled to the end position without
            // animation.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ScrollTo(itemVisibilityEventArgs.Item, ScrollToPosition.End, false);
            }
        }

        private void onItemSelected(object sender, SelectedItemChangedEventArgs arguments)
        {
            // Clearing the selection lets the same row be tapped again, and the command uses the
            // item from the event arguments.
            SelectedItem = null;
            (arguments.SelectedItem as ChannelViewModel)?.OpenChannelCommand.Execute(null);

        }

        #endregion
    }
}
