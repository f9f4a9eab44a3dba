/*
 * Android entry point for the app. The launcher activity sets toolbar and tab layouts, starts the
 * popup plugin, runs base creation, preloads native libraries by name, then replaces the splash
 * look with the regular theme. It also opens for view intents on two custom URL schemes. The
 * application class adjusts base notification settings: a fallback title, a fixed icon and color,
 * and a target activity. Notifications are visible only when the app is not in the foreground.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content;
using Android.Content.Res;

using Rg.Plugins.Popup;

using CoreDroid = Common.CoreDroid;
using CoreStandard = Common.CoreStandard;

namespace SmartManager.Droid
{
	/// <summary>
	/// Handling screen size and orientation changes keeps the activity from being recreated on
	/// rotation, and SingleTop reuses an instance already on top instead of stacking a new one.
	/// </summary>
	[Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/SM_IT_Theme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop, AlwaysRetainTaskState = true, StateNotNeeded = false, Name = "com.it.smartmanager2020.MainActivity")]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "smartmanager.2020.itconfigs")]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "smartmanager.2020.itconfig")]
	public class MainActivity : CoreDroid.MainActivityBase
	{
		public override CoreStandard.ApplicationBase CreateApplication()
		{
			return new App();
		}

		protected override void OnCreate(Bundle bundle)
		{
			// Both resource ids are static and are set before base.OnCreate so they are in place
			// when the base activity builds its toolbar and tabs.
			Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.NewToolbar;
			Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabs;

			Popup.Init(this, bundle);

			base.OnCreate(bundle);

			string[] embeddedLibraries = { "osi", "cac", "cagui", "cspb", "cspe", "cspib", "ekc1", "euscp", "epcp", "iscp", "km.ekc1", "km.eka1c", "km.fs", "km", "ldapc", "pkif", "usb", "km.idcard" };
			Common.EUSignDroid.IEUSignCP.PreLoadLibraries(embeddedLibraries);

			// Set the Android's status bar color
			if ((int)Android.OS.Build.VERSION.SdkInt >= 21) {
				// SetStatusBarColor exists only from API 21, hence the SDK check; the hex string
				// comes from the current application object.
				Window.SetStatusBarColor(Android.Graphics.Color.ParseColor(CoreStandard.ApplicationBase.Current.MainAppColorHex));
			}

			// Set the background image for the Splash Screen
			Window.SetBackgroundDrawableResource(Resource.Drawable.background1);
			// Set the Activity's theme
			SetTheme(Resource.Style.SM_IT_Theme);
		}
	}

	[Application(UsesCleartextTraffic = true, Icon = "@drawable/icon")]
	public class MainApplication : CoreDroid.MainApplicationBase
	{
		public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transer) : base(handle, transer)
		{
			NotificationSenderId = "YOUR_NOTIFICATION_SENDER_ID";
		}

		public override CoreDroid.NotificationParameters GetNotificationParameters(CoreStandard.Interfaces.NotificationPayload notificationPayload)
		{
			CoreDroid.NotificationParameters notificationParameters = base.GetNotificationParameters(notificationPayload);

			// The localized text is used only when the payload gave a null or empty title.
			if (string.IsNullOrEmpty(notificationParameters.Title))
			{
				notificationParameters.Title = GetString(Resource.String.str_text_notification);
			}
			notificationParameters.Icon = Resource.Drawable.notification;

			notificationParameters.Color = Android.Graphics.Color.White;

			notificationParameters.ActivityType = typeof(MainActivity);
			// Equivalent to !IsAppInForeground(): visible while the app is in the background and
			// hidden while it is in front.
			notificationParameters.Visible = IsAppInForeground() ? false : true;

			return notificationParameters;
		}

		public bool IsAppInForeground()
		{
			var context = Android.App.Application.Context;
			var activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
			var runningProcesses = activityManager.RunningAppProcesses;
			// A null process list is treated as background, so the notification stays visible.
			if (runningProcesses == null)
				return false;

			var packageName = context.PackageName;
			foreach (var processInfo in runningProcesses)
			{
				// Only a process whose name equals the package name counts, so other processes of
				// the app are ignored.
				if (processInfo.Importance == Android.App.Importance.Foreground && processInfo.ProcessName == packageName)
				{
					return true;
				}
			}
			return false;
		}

	}
}
