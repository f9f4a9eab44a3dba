/*
 * Lets the user edit the channels of a hub list. It keeps a local list of ChannelTag items, shown
 * on screen, and mirrors every change into ViewModel.Channels as ListTag items. A suggestion
 * picked in the editor is added to both lists unless its code is already present, checked with
 * Text.CompareEx. Tapping a row's image removes that code from both. The Next toolbar item pushes
 * the hashtag page with the same view model and flag.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Belralio.Model;
using Common.CoreStandard.Tools;

namespace Belralio.View
{
    public partial class HubListChannelsEditPage : HubListChannelsEditPageXaml
    {
        /// <summary>
        /// Not read here; only handed on to the hashtag page.
        /// </summary>
        readonly bool _newList;
        /// <summary>
        /// Bound as ChannelList.ItemsSource, so it must stay in step with ViewModel.Channels.
        /// </summary>
        readonly ObservableCollectionFast<ChannelTag> _selectedChannels = new ObservableCollectionFast<ChannelTag>();

        public HubListChannelsEditPage(HubListViewModel viewModel, bool newList) : base(viewModel)
        {
            InitializeComponent();
            _newList = newList;
            if (viewModel.Channels != null)
            {
                // Seeds the local list by converting each existing ListTag to a ChannelTag.
                _selectedChannels.AddRangeTop(viewModel.Channels.Select(tag => new ChannelTag { Code = tag.ChannelCode, Name = tag.ChannelName }).ToList(), true);
            }
            
            ChannelEditor.ViewModel = new HubEditorHelpViewModel();
            ChannelEditor.SuggestionSelected += (sender, selectedItem) =>
            {
                var tag = selectedItem as ChannelTag;
                // A null or already-selected code adds nothing and only clears the suggestion
                // context.
                if (tag == null || _selectedChannels.Any(channel => Text.CompareEx(channel.Code, tag.Code)))
                {
                    ChannelEditor.ViewModel.ClearContext();
                    return;
                }
                // Channels can be null for a list with no channels yet, so it is created on first
                // add.
                ViewModel.Channels = ViewModel.Channels ?? new System.Collections.ObjectModel.ObservableCollection<ListTag>();
                _selectedChannels.Add(tag);
                ViewModel.Channels.Add(new ListTag { ChannelCode = tag.Code, ChannelName = tag.Name });
                ChannelEditor.Editor.Text = string.Empty;
                ChannelEditor.ViewModel.ClearContext();
            };
            ChannelEditor.Placeholder = Belralio.Resources.BelralioResources.SearchChannels;
            ChannelList.ItemsSource = _selectedChannels;

            var nextItem = new ToolbarItem { Text = Belralio.Resources.BelralioResources.Next };
            nextItem.Clicked += (sender, args) => done();
            ToolbarItems.Add(nextItem);
            // The selected list is shown only while suggestions are hidden.
            ChannelEditor.ViewModel.SuggestionsVisibleChanged += (sender, args) => ChannelList.IsVisible = !ChannelEditor.ViewModel.IsSuggestionsVisible;
        }

        void done()
        {
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    await Navigation.PushAsync(new HubListHashTagsEditPage(ViewModel, _newList));
                });
        }

        void removeChannel(object sender, EventArgs arguments)
        {
            // The code comes from the tapped Image's bound ChannelTag; every entry matching it is
            // removed.
            var code = ((sender as Image)?.BindingContext as ChannelTag)?.Code;
            var list = _selectedChannels.ToList();
            list.RemoveAll(tag => Text.CompareEx(tag.Code, code));
            _selectedChannels.Reset(list);
            var viewList = ViewModel.Channels.ToList();
            viewList.RemoveAll(tag => Text.CompareEx(tag.ChannelCode, code));
            // Assigns a new collection, so code holding the old instance stops seeing later
            // changes.
            ViewModel.Channels = new System.Collections.ObjectModel.ObservableCollection<ListTag>(viewList);
        }
    }

    /// <summary>
    /// Fixes the generic page base to HubListViewModel for the XAML partial class.
    /// </summary>
    public class HubListChannelsEditPageXaml: BelralioContentPageBase<HubListViewModel>
    {
        public HubListChannelsEditPageXaml(HubListViewModel viewModel)
            : base(viewModel)
        {
        }
    }
}
