using System;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Adds a web-service address: once the address answers, it is saved as the one in use and UrlAdded is raised.
    /// </summary>
    public class UrlAddPage : UrlEditPage
    {
        public UrlAddPage()
        {
            Title = AppResources.AddNew;
            MessagingCenter.Subscribe<ApplicationBase, UrlSettingsViewModel.WebServiceURLViewModel>(this, "UrlAdded", (sender, url) =>
            {
                if (url != ViewModel)
                {
                    return;
                }

                MessagingCenter.Unsubscribe<ApplicationBase, UrlSettingsViewModel.WebServiceURLViewModel>(this, "UrlAdded");
                UrlSettingsViewModel.Store(url);
                UrlAdded?.Invoke(this, EventArgs.Empty);
            });
        }

        public event EventHandler UrlAdded;
    }
}
