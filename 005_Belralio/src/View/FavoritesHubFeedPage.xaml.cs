/*
 * Feed page for favorites that asks its view model to refresh its elements once the base class
 * reports the page loaded.
 */
using System;
using Belralio.Helpers;
using Belralio.Model;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
    public partial class FavoritesHubFeedPage : FavoritesHubFeedPageXaml
    {
        public FavoritesHubFeedPage()
        {
            InitializeComponent();
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            await ViewModel.RefreshElements();
        }
    }
}
