/*
 * Tabbed main page that opens hashtag search pages and channel pages by pushing them onto its
 * navigation stack. Each open method first checks whether the top page already shows the requested
 * hashtag or channel and returns without pushing if so, which avoids stacking the same page twice.
 * Pushes are posted to the main thread and not awaited, so the returned task can complete before
 * the new page appears. OpenChannel awaits loading the channel details before deciding whether to
 * push.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Belralio.View
{
    public class MainPageBase : BaseTabbedPageDI<MainPageViewModel>
    {
        public MainPageBase()
        {
            NavigationPage.SetBackButtonTitle(this, BelralioResources.Back);
        }

        #region Hashtag and channel appearance

        public virtual async Task OpenHashtag(string hashtagCode)
        {
            // Null or empty codes skip trimming but still go on; "#" + null gives "#", so a search
            // for a bare "#" is opened.
            if (!string.IsNullOrEmpty(hashtagCode))
            {
                hashtagCode = hashtagCode.Trim();
            }

            if (Navigation.NavigationStack.LastOrDefault() is SearchHubPage searchHubPage)
            {
                if (searchHubPage.ViewModel != null)
                {
                    // Compares against the same "#"-prefixed, trimmed form that Search receives,
                    // for example " news " becomes "#news".
                    if (Text.CompareEx(searchHubPage.ViewModel.SearchString, ("#" + hashtagCode)))
                    {
                        return;
                    }
                }
            }
            
            // The search is started before the page is pushed, so the page already holds its
            // search string when it appears.
            var page = new SearchHubPage();
            page.Search("#" + hashtagCode);

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(page);
            });
        }

        public virtual async Task OpenChannel(string channelCode)
        {
            if (Navigation.NavigationStack.LastOrDefault() is BaseContentPage<ChannelViewModel> currentPage)
            {
                if (currentPage.ViewModel != null)
                {
                    if (Text.CompareEx(currentPage.ViewModel.Code, channelCode))
                    {
                        return;
                    }
                }
            }

            // If we don't have that channel loaded, load the details.
            var channelViewModel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);
            // An empty Name is taken to mean the view model from the factory has no details loaded
            // yet.
            if (string.IsNullOrEmpty(channelViewModel.Name))
            {
                await channelViewModel.LoadDetails();
            }

            // Only open the channel page if it's not one of the user's own channels.
            if (Settings.Properties.AvailableChannels.Find(userChannel => userChannel.Code == channelCode.ToUpper()) == null)
            {
                // Reached only when no user channel's Code equals channelCode in upper case;
                // details were loaded above even for the user's own channels, which are never
                // pushed here.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new ChannelPage(channelViewModel));
                });
            }
        }

        #endregion
    }
}
