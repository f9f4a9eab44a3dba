/*
 * Shows a text message and reports how long the page stayed visible. OnAppearing records the start
 * time, and OnDisappearing sends the elapsed time as a tracker event named after the page's type.
 */
using Common.CoreStandard.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{

    /// <summary>
    /// Empty default page.
    /// </summary>
    public partial class EmptyPage : ContentPage
    {
        DateTime startTime;
        /// <summary>
        /// Initializes page as temporary page.
        /// </summary>
        public EmptyPage(string text)
        {
            InitializeComponent();
            // These iOS-specific settings have no effect on other platforms.
            this.On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            this.On<iOS>().SetUseSafeArea(true);
            messageLabel.Text = text;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            startTime = DateTime.Now;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The elapsed TimeSpan goes out in its default text form, such as "00:00:05.1234567"
            // for about five seconds.
            FirebaseTracker.SendEvent(GetType().Name, "Time", (DateTime.Now - startTime).ToString());
        }
    }
}
