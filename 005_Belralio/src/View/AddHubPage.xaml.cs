/*
 * Composes a new post or a repost. The constructors fill the view model; for a repost they copy
 * the source hub's display fields, or those of that hub's own source. initialize then builds the
 * editor, a send toolbar item and the tag-suggestion handling. Sending runs addHub, which
 * publishes the text and closes the page. The IsAddingNewHub flag blocks a second send while one
 * is running.
 */
using Xamarin.Forms;
using System;
using Belralio.ViewModel;
using Belralio.Factory;
using Belralio.Resources;
using Belralio.Controls;
using Belralio.Model;
using System.Linq;

namespace Belralio.View
{
    public partial class AddHubPage : AddHubPageXaml
    {
        #region Constructors

        public AddHubPage()
        {
            // PlaceHolder is set before initialize because initialize copies it into the editor.
            ViewModel.PlaceHolder = BelralioResources.EnterMessage;
            initialize();
            ViewModel.ForRepost = false;
        }

        public AddHubPage(string sourceHubId)
        {
            ViewModel.SourceHubId = sourceHubId;
            ViewModel.ForRepost = true;
            ViewModel.Title = BelralioResources.RePost;
            ViewModel.PlaceHolder = BelralioResources.RepostMessage;

            var sourceHubViewModel = DependencyService.Get<IHubViewModelFactory>().GetViewModel(sourceHubId);

            // If the chosen hub is itself a repost, its SourceHub is followed so the preview shows
            // the underlying post. Only one level is followed.
            if (sourceHubViewModel.SourceHub != null)
            {
                sourceHubViewModel = DependencyService.Get<IHubViewModelFactory>().GetViewModel(sourceHubViewModel.SourceHub);
            }

            ViewModel.Icon = sourceHubViewModel.Icon;
            ViewModel.ChannelName = sourceHubViewModel.ChannelName;
            ViewModel.TimeStamp = sourceHubViewModel.TimeStamp;
            ViewModel.Description = sourceHubViewModel.Description;
            ViewModel.IconUrl = sourceHubViewModel.IconUrl;
            
            initialize();
        }
        #endregion

        private async void addHub()
        {
            var txt = Message.Editor.Text;

            // A repost may go without text: it is then shared as it is.
            if (string.IsNullOrWhiteSpace(txt) && !ViewModel.ForRepost)
                return;

            // Ignores taps that arrive while an earlier Publish is still pending.
            if (ViewModel.IsAddingNewHub)
                return;

            // AddingHub raises the flag now and clears it on Dispose, so it is reset even if
            // Publish or PopAsync throws.
            using (new AddingHub(ViewModel))
            {
                await ViewModel.Publish(txt);
                await this.Navigation.PopAsync();
            }
        }
        private void initialize()
        {
            ViewModel.IsAddingNewHub = false;
            InitializeComponent();

            var sendButton = new ToolbarItem { Text = BelralioResources.SendPost };
            sendButton.Clicked += (sender, args) => addHub();

            ToolbarItems.Add(sendButton);

            var viewModel = new Belralio.ViewModel.ContextHelp.HubEditorHelpViewModel();
           
            Message.ViewModel = viewModel;
            Message.Placeholder = ViewModel.PlaceHolder;
            Message.SuggestionSelected += (sender, selectedItem) =>
            {
                string txt;
                if (selectedItem is ChannelTag channelTag)
                {
                    // Channel codes are inserted lowercased. A null Code gives null, which
                    // string.Join writes as empty.
                    txt = channelTag.Code?.ToLower();
                }
                else if (selectedItem is HashTag hashTag)
                {
                    txt = hashTag.Value;
                }
                else
                {
                    return;
                }

                // Replaces the last word with the chosen tag. For example, "hi #fo" splits to
                // ["hi","#fo"] and becomes "hi " plus the tag value. Line breaks become spaces.
                var lookup = Message.Editor.Text.Split(' ', '\r', '\n');
                lookup[lookup.Length - 1] = txt;
                Message.Editor.Text = string.Join(" ", lookup);

                // Clears the suggestion context so the list closes after a choice.
                Message.ViewModel.ClearContext();
            };
            Message.Editor.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Editor));
            Message.Editor.TextColor = Color.Black;
            Message.SuggestionItemDataTemplate = new DataTemplateSelector
            {
                Selector = onSelectTemplate
            }.Template;
           
        }
        private DataTemplate onSelectTemplate(object item)
        {
            // Every item that is not a ChannelTag gets the hashtag template.
            if (!(item is ChannelTag)) return (DataTemplate)Resources["HashTagTemplate"];
            return (DataTemplate)Resources["ChannelTagTemplate"];
        }

        /// <summary>
        /// Holds IsAddingNewHub true for the lifetime of a using block.
        /// </summary>
        private class AddingHub : IDisposable
        {
            private readonly AddHubViewModel _viewModel;

            public AddingHub(AddHubViewModel viewModel)
            {
                _viewModel = viewModel;
                _viewModel.IsAddingNewHub = true;
            }

            public void Dispose()
            {
                _viewModel.IsAddingNewHub = false;
            }
        }
    }
}
