/*
 * Shows a hub's detail page: a comments section fills the page, and its list header is a template
 * picked by hub type. Construction adds a share toolbar item, and an owner menu for deleting when
 * the hub belongs to the current channel. OnLoaded loads the hub details before the comments.
 * Appearing and disappearing events are passed on to the comments section.
 */
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HubPage
    {
        /// <summary>
        /// Created in initialize and also set as Content, so OnAppearing and OnDisappearing reach
        /// the same instance through Content.
        /// </summary>
        private CommentsSection _commentsSection;

        public HubPage()
        {
            initialize();
        }

        public HubPage(HubViewModel hubViewModel) : base(hubViewModel)
        {
            initialize();
        }

        /// <summary>
        /// Tags tracking data with the hub's id under the "hubid" key.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, string> GetTrackMetadata()
        {
            return new System.Collections.Generic.Dictionary<string, string>
            {
                { "hubid", ViewModel.HubId }
            };
        }

        protected override async void OnLoaded()
        {
            // "S" never loads here. "Q" and "C" load only when ChannelName is set. Any other type
            // always loads.
            switch (ViewModel.HubType)
            {
                case "S":
                    return;
                case "Q":
                case "C":
                    if (string.IsNullOrEmpty(ViewModel.ChannelName))
                        return;
                    break;
            }
            // Details are awaited before the comments load, so the comments section runs after the
            // view model is filled.
            await ViewModel.LoadHubDetails();
            await _commentsSection.OnLoaded();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            (Content as CommentsSection)?.OnAppearing();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (Content as CommentsSection)?.OnDisappearing();
        }
        private void initialize()
        {
            InitializeComponent();
            sendButton();
            createMoreMenu();
            // Reads HubType at construction: "S" gives RehubTemplate, "Q" gives QuoteTemplate, and
            // anything else gives HubTemplate.
            var headerTemplate = (Xamarin.Forms.View) Resources[ViewModel.HubType == "S" ? "RehubTemplate" : ViewModel.HubType == "Q" ? "QuoteTemplate" : "HubTemplate"];
            _commentsSection = new CommentsSection(ViewModel);
            _commentsSection.ListView.Header = headerTemplate;
            Content = _commentsSection;
        }
        private void sendButton()
        {
            var shareButton = new ToolbarItem
            {
                BindingContext = ViewModel,
                Text = Common.CoreStandard.Properties.Resources.Share,
                Icon = "share_external.png",
                Order = ToolbarItemOrder.Primary
            };
            shareButton.Clicked += async (sender, args) =>
            {
                // The description is HTML, so it is turned into plain text before it goes to the
                // system share sheet.
                await Xamarin.Essentials.Share.RequestAsync(HtmlContent.Html2PlainTextQuick(ViewModel.Description));
            };
            ToolbarItems.Add(shareButton);
        }
        private void createMoreMenu()
        {
            // No owner menu is added unless the hub's channel code matches the current channel
            // under Text.CompareEx.
            if (!Text.CompareEx(ViewModel.ChannelCode, Settings.CurrentChannelCode))
                return;
            var ownerMenuButton = new ToolbarItem
            {
                BindingContext = ViewModel,
                Text = "more",
                Icon = "more.png",
                Order = ToolbarItemOrder.Primary
            };
            ownerMenuButton.Clicked += moreMenuButtonOnClicked;
            ToolbarItems.Add(ownerMenuButton);
        }

        private async void moreMenuButtonOnClicked(object sender, System.EventArgs eventArgs)
        {
            var deleteHubAction = BelralioResources.Delete;
            var action = await DisplayActionSheet(BelralioResources.MakeChoice, BelralioResources.Cancel,
                null, deleteHubAction);
            // Cancel, or dismissing the sheet, yields something other than the delete label, so
            // nothing is deleted.
            if (action != deleteHubAction)
                return;
            await HubsRepository.DeleteHub(Settings.CurrentChannelCode, ViewModel.HubId);
            await Navigation.PopAsync();
            // Sent after the pop with the view model attached, so subscribers can tell which hub
            // was removed.
            MessagingCenter.Send(ApplicationBase.Current, "HubDeleted", ViewModel);
        }

    }
}
