/*
 * View model for writing a post. With no source hub id, Publish creates a new hub in the current
 * channel; otherwise it reposts the source hub, as a plain share when the text is blank or as a
 * quote when it is not. After a successful repost it marks matching hub view models of other
 * channels as rehubbed, and in every case it sends "HubAdded".
 */
using System.Threading.Tasks;
using Belralio.Repository;
using Belralio.Resources;
using Common.CoreStandard;

namespace Belralio.ViewModel
{
    using Factory;

    using Xamarin.Forms;

    public class AddHubViewModel : HubViewModel
    {
        string _placeHolder;

        bool _forRepost;

        bool _isAddingNewHub;

        public string PlaceHolder
        {
            get { return _placeHolder; }
            set { SetPropertyChanged(ref _placeHolder, value); }
        }

        public bool ForRepost
        {
            get { return _forRepost; }
            set { SetPropertyChanged(ref _forRepost, value); }
        }

        public bool IsAddingNewHub
        {
            get { return _isAddingNewHub; }
            set { SetPropertyChanged(ref _isAddingNewHub, value); }
        }

        public AddHubViewModel()
        {
            Title = BelralioResources.NewPost;
        }

        /// <summary>
        /// The base constructor also receives the id; unlike the parameterless constructor, this
        /// one sets no title.
        /// </summary>
        public AddHubViewModel(string sourceHubId) : base(sourceHubId)
        {
            SourceHubId = sourceHubId;
        }

        public async Task Publish(string messageText)
        {
            // A null or empty SourceHubId means a new post, whose newlines become <br> before
            // sending ("a\nb" is sent as "a<br>b"); quoted text is sent unchanged.
            if (string.IsNullOrEmpty(SourceHubId))
            {
                // New message                
                await HubsRepository.AddHub(Settings.CurrentChannelCode, messageText.Replace("\n", "<br>"));
            }
            else
            {
                // Repost

                var hubFactory = DependencyService.Get<IHubViewModelFactory>();
                // The source hub's view model is fetched first so that its own SourceHubId is
                // known when other hubs are matched.
                var sourceHubViewModel = hubFactory.GetViewModel(SourceHubId);

                Common.CoreStandard.Model.RequestResult requestResult;

                // Text of only whitespace counts as no text, so the hub is shared as it is.
                if (string.IsNullOrWhiteSpace(messageText))
                {
                    requestResult = await HubsRepository.ShareHub(SourceHubId);
                }
                else
                {
                    // Publish the message as a quote of the source hub
                    requestResult = await HubsRepository.QuoteHub(Settings.CurrentChannelCode, messageText, SourceHubId);
                }

                // A null or failed result marks nothing, but HubAdded is still sent below.
                if (requestResult != null && requestResult.Success)
                {
                    // Mark the source hub as rehubbed in the feeds of other channels
                    foreach(var hubViewModel in hubFactory)
                    {
                        // Hubs whose ChannelCode matches the current channel under Text.CompareEx
                        // are skipped, so only the feeds of other channels are updated.
                        if (Common.CoreStandard.Tools.Text.CompareEx(Settings.CurrentChannelCode, hubViewModel.ChannelCode))
                            continue;
                        
                        // When the source hub is itself a repost, matching uses its original hub
                        // id, which marks both the original and other reposts of it; otherwise
                        // matching uses SourceHubId directly.
                        if (sourceHubViewModel.SourceHub != null)
		                {
			                if (string.Equals(hubViewModel.SourceHubId, sourceHubViewModel.SourceHubId) ||
			                    string.Equals(hubViewModel.HubId, sourceHubViewModel.SourceHubId))
			                {
				                hubViewModel.IsRehubed = true;
			                }
		                }
		                else
		                {
			                if (string.Equals(hubViewModel.SourceHubId, SourceHubId) ||
			                    string.Equals(hubViewModel.HubId, SourceHubId))
			                {
				                hubViewModel.IsRehubed = true;
			                }
		                }
                    }
                }
            }

            // Sent after a new post and after any repost attempt, successful or not.
            MessagingCenter.Send(ApplicationBase.Current, "HubAdded");
        }
    }
}
