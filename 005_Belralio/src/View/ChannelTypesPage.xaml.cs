/*
 * Builds a Xamarin.Forms page that asks its ChannelTypesViewModel to refresh its elements once the
 * page has loaded.
 */
using System;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Belralio.View
{
    public partial class ChannelTypesPage : ChannelTypesPageXaml
    {
        public ChannelTypesPage()
        {
            InitializeComponent();
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            // The refresh is awaited only after the base load handling has run.
            await ViewModel.RefreshElements();
        }
    }

    /// <summary>
    /// Supplies ChannelTypesViewModel as the base page's type argument and adds no members.
    /// </summary>
    public class ChannelTypesPageXaml: BelralioContentPageBase<ChannelTypesViewModel>
    {
    }
}
