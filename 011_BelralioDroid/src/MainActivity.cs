using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Android.App;
using Android.Content;
using Common.CoreStandard;
using Common.CoreStandard.Interfaces;
using Belralio.Helpers;

namespace Belralio.Droid
{
	/// <summary>
	/// The intent filter lets browser links with the belralio scheme open this activity through the
	/// VIEW action.
	/// </summary>
	[Activity(Label = "@string/app_name", MainLauncher = true)]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "belralio")]
	public class MainActivity : Common.CoreDroid.MainActivityBase
	{
		public override Common.CoreStandard.ApplicationBase CreateApplication()
		{
			return new Belralio.App();
		}

		/// <summary>
		/// A tapped link (belralio://channel?code=..., hashtag, subscribechannelnf, sendmessage) goes to the app as a touched OpenUrl payload;
		/// a tapped notification comes as belralio://notification?ACTION=...&amp;KEY=value (its payload keys).
		/// </summary>
		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			if (!Uri.TryCreate(intent?.DataString, UriKind.Absolute, out var uri) || uri.Scheme != "belralio")
				return;
			var query = HttpUtility.ParseQueryString(uri.Query);
			var notification = uri.Host == "notification";
			ApplicationBase.Current.OnIncomingPayload(new NotificationPayload
			{
				Action = notification ? query["ACTION"] : Actions.OpenUrl,
				Payload = notification ? query.AllKeys.Where(key => key != "ACTION").ToDictionary(key => key, key => (object)query[key]) : new Dictionary<string, object> { ["URI"] = uri },
				NotificationInteractionType = NotificationInteractionType.Touch
			});
		}
	}
}
