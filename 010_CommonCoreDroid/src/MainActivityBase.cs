using System;
using Android.Content;
using Android.OS;
using Common.CoreStandard;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Common.CoreDroid
{
    /// <summary>
    /// The apps' main activity: starts Forms and shows the application that the head creates.
    /// </summary>
    public abstract class MainActivityBase : FormsAppCompatActivity
    {
        /// <summary>The activity that shows the application.</summary>
        public static MainActivityBase Current { get; private set; }

        public abstract ApplicationBase CreateApplication();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Current = this;
            // The phone's runtime has the legacy code pages (a label without ZPL markers is sent as Windows-1251).
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Forms.Init(this, savedInstanceState);
            LoadApplication(CreateApplication());
            Scanners.Start(this);
        }

        /// <summary>
        /// A link of the activity's intent filters (the auto-config address) goes to the application.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (Uri.TryCreate(intent?.DataString, UriKind.Absolute, out var uri))
                ApplicationBase.Current.SendOnAppLinkRequestReceived(uri);
        }
    }
}
