/*
 * Static helpers that add or subtract one from a counter on the current channel's profile: hubs,
 * following or favorites. Each method resolves the profile view model factory through
 * DependencyService and takes the view model for Settings.CurrentChannelCode. No state is kept
 * between calls, so every change lands on whichever channel is current at call time. Nothing
 * clamps the counters, so a decrement from zero leaves a negative count.
 */
using Belralio.Factory;
using Xamarin.Forms;

namespace Belralio.Tools
{
    public class ChannelCountersService
    {
        /// <summary>
        /// The instance holds nothing; every member is static.
        /// </summary>
        public ChannelCountersService()
        {
        }

        public static void DecrementUserProfileHubsQt()
        {
            IProfileViewModelFactory profileViewModelFactory = DependencyService.Get<IProfileViewModelFactory>();
            var userProfileViewModel = profileViewModelFactory.GetViewModel(Settings.CurrentChannelCode);

            userProfileViewModel.HubsQt -= 1;
        }

        public static void IncrementUserProfileFollowingQt()
        {
            IProfileViewModelFactory profileViewModelFactory = DependencyService.Get<IProfileViewModelFactory>();
            var userProfileViewModel = profileViewModelFactory.GetViewModel(Settings.CurrentChannelCode);

            userProfileViewModel.FollowingQt += 1;
        }
        public static void DecrementUserProfileFollowingQt()
        {
            IProfileViewModelFactory profileViewModelFactory = DependencyService.Get<IProfileViewModelFactory>();
            var userProfileViewModel = profileViewModelFactory.GetViewModel(Settings.CurrentChannelCode);

            userProfileViewModel.FollowingQt -= 1;
        }

        public static void DecrementUserProfileFavoriteQt()
        {
            IProfileViewModelFactory profileViewModelFactory = DependencyService.Get<IProfileViewModelFactory>();
            var userProfileViewModel = profileViewModelFactory.GetViewModel(Settings.CurrentChannelCode);

            userProfileViewModel.FavoritesCount -= 1;
        }

        public static void IncrementUserProfileHubsQt()
        {
            IProfileViewModelFactory profileViewModelFactory = DependencyService.Get<IProfileViewModelFactory>();
            var userProfileViewModel = profileViewModelFactory.GetViewModel(Settings.CurrentChannelCode);

            userProfileViewModel.HubsQt += 1;
        }
    }
}
