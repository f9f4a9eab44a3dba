// Stand-in for Xamarin.Android (Mono.Android): the Android members that the heads call, answered from the head's AndroidManifest.xml, Resources/ and generated Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

	/// <summary>Raised (by the console screen) for an exception that no code of the app caught.</summary>
	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		internal static void Raise(Exception e) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(e));

		/// <summary>A new process (a launch) starts with no handlers.</summary>
		internal static void Reset() => UnhandledExceptionRaiser = null;
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) => Exception = e;

		public Exception Exception { get; }
		public bool Handled { get; set; }
	}
}

namespace Android.OS
{
	public class Bundle { }

	public enum BuildVersionCodes { Lollipop = 21, Q = 29 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>Android 10, the platform whose framework resources aapt builds the heads against.</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int argb) => Argb = argb;

		public int Argb { get; }

		public static Color White => new Color(-1);

		/// <summary>Reads #RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			// Only #RRGGBB and #AARRGGBB are read here, and anything else throws, unlike Android's
			// Color.ParseColor, which also accepts colour names such as "red".
			if (colorString == null || colorString.Length != 7 && colorString.Length != 9 || colorString[0] != '#'
				|| !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
				throw new ArgumentException("Unknown color: " + colorString);
			return new Color((int)(colorString.Length == 7 ? value | 0xFF000000 : value));
		}
	}
}

namespace Android.Views
{
	public class Window
	{
		readonly Android.Content.Context _context;

		internal Window(Android.Content.Context context) => _context = context;

		public Color StatusBarColor { get; private set; }
		public int BackgroundResource { get; private set; }

		public void SetStatusBarColor(Color color) => StatusBarColor = color;

		public void SetBackgroundDrawableResource(int resid) => BackgroundResource = _context.Resources.Check(resid, "drawable");
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.Content.Res
{
	/// <summary>The resources of a package: ids from its generated Resource class, texts from the values files and the manifest that its build embeds.</summary>
	public class Resources
	{
		readonly Assembly _package;
		readonly Dictionary<int, (string Type, string Name)> _ids = new Dictionary<int, (string, string)>();

		internal Resources(Assembly package)
		{
			_package = package;
			var resource = package.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedTypes().Length > 0);
			foreach (var type in resource?.GetNestedTypes() ?? Type.EmptyTypes)
				foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					_ids[(int)field.GetValue(null)] = (type.Name.ToLowerInvariant(), field.Name);
		}

		internal string PackageName => (string)Xml("AndroidManifest.xml").Root.Attribute("package");

		/// <summary>
		/// defPackage is ignored in this stub, unlike Android, which looks the name up in that
		/// package; an unknown name gives 0, as it does on Android.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage) =>
			_ids.FirstOrDefault(i => i.Value == (defType, name.Replace('.', '_'))).Key;

		public string GetString(int id)
		{
			var name = _ids[Check(id, "string")].Name;
			return _package.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/")).SelectMany(n => Xml(n).Root.Elements("string"))
				.Select(s => ((string)s.Attribute("name")).Replace('.', '_') == name ? s.Value : null).FirstOrDefault(s => s != null) ?? throw new NotFoundException(id);
		}

		internal int Check(int resid, string type) => _ids.TryGetValue(resid, out var id) && id.Type == type ? resid : throw new NotFoundException(resid);

		XDocument Xml(string name)
		{
			using (var stream = _package.GetManifestResourceStream(name) ?? throw new InvalidOperationException(name + " is not packaged in " + _package.GetName().Name))
				return XDocument.Load(stream);
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(int resid) : base("Resource ID #0x" + resid.ToString("x")) { }
		}
	}
}

namespace Android.Content
{
	public abstract class Context
	{
		public const string ActivityService = "activity";
		public const string NotificationService = "notification";
		public const string PrintService = "print";

		/// <summary>The started head, whose resources every context of the process reads.</summary>
		internal static Assembly Package;

		/// <summary>The receivers registered in the process; a launch starts with the home screen's alone, which shows the count that an
		/// app broadcasts for its icon's badge (as launchers take it) as a line.</summary>
		internal static List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers;

		static Context() => Reset();

		internal static void Reset() => Receivers = new List<(BroadcastReceiver, IntentFilter)> { (new HomeScreen(), new IntentFilter("android.intent.action.BADGE_COUNT_UPDATE")) };

		Resources _resources;

		public Resources Resources => _resources ?? (_resources = new Resources(Package ?? GetType().Assembly));
		public string PackageName => Resources.PackageName;

		public string GetString(int resId) => Resources.GetString(resId);

		public object GetSystemService(string name) => name switch
		{
			ActivityService => new ActivityManager(this),
			NotificationService => new NotificationManager(),
			PrintService => new Android.Print.PrintManager(),
			_ => null
		};

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			Receivers.Add((receiver, filter));
			return null;
		}

		public void SendBroadcast(Intent intent) => Broadcast(intent);

		/// <summary>Delivers the intent to each receiver whose filter takes its action; false when none does.</summary>
		internal bool Broadcast(Intent intent)
		{
			// Receivers run at once on the sending thread and match by action alone, unlike
			// Android, which delivers broadcasts later on the main thread and also checks
			// categories and data.
			var receivers = Receivers.Where(r => r.Filter.Action == intent.Action).ToList();
			receivers.ForEach(r => r.Receiver.OnReceive(this, intent));
			return receivers.Count > 0;
		}

		sealed class HomeScreen : BroadcastReceiver
		{
			public override void OnReceive(Context context, Intent intent) => Xamarin.Forms.Platform.Android.ConsoleScreen.Current?.Print("[badge] " + intent.GetIntExtra("badge_count", 0));
		}
	}

	public abstract class BroadcastReceiver
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class IntentFilter
	{
		public IntentFilter(string action) => Action = action;

		internal string Action { get; }
	}

	public class Intent
	{
		readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent(string action) => Action = action;

		public string Action { get; }

		/// <summary>The address of an ActionView intent.</summary>
		public string DataString { get; internal set; }

		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);

		public string GetStringExtra(string name) => name != null && _extras.TryGetValue(name, out var value) ? value as string : null;
		public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var value) && value is int number ? number : defaultValue;

		Intent Put(string name, object value)
		{
			_extras[name] = value;
			return this;
		}

		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
	}
}

namespace Android.Webkit
{
	/// <summary>A web view off the screen: a page loads at once.</summary>
	public class WebView
	{
		WebViewClient _client;

		public WebView(Android.Content.Context context) => Context = context;

		public Android.Content.Context Context { get; }
		public string Url { get; private set; }

		public void SetWebViewClient(WebViewClient client) => _client = client;

		public void LoadUrl(string url) => _client?.OnPageFinished(this, Url = url);

		/// <summary>
		/// documentName is ignored here, unlike Android, where it names the printed document; the
		/// adapter only carries the loaded address.
		/// </summary>
		public Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new Android.Print.PrintDocumentAdapter(Url);
	}

	public class WebViewClient
	{
		public virtual void OnPageFinished(WebView view, string url) { }
	}
}

namespace Android.Print
{
	public class PrintDocumentAdapter
	{
		internal PrintDocumentAdapter(string url) => Url = url;

		internal string Url { get; }
	}

	public class PrintAttributes { }

	/// <summary>The phone's print service: a job prints the address of the page it was given as a line.</summary>
	public class PrintManager
	{
		public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes) =>
			Xamarin.Forms.Platform.Android.ConsoleScreen.Current?.Print("[print] " + documentAdapter.Url);
	}
}

namespace Android.App
{
	using Android.Content;
	using Android.OS;
	using Android.Views;

	public enum Importance { Foreground = 100, Background = 400 }

	public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public string Name { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool AlwaysRetainTaskState { get; set; }
		public bool StateNotNeeded { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) => Actions = actions;

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Icon { get; set; }
		public bool UsesCleartextTraffic { get; set; }
	}

	public class Application : Context
	{
		public Application(IntPtr javaReference, JniHandleOwnership transfer) => Context = this;

		public static Context Context { get; private set; }

		public virtual void OnCreate() { }
	}

	public class Notification
	{
		internal string Title, Text;

		public class Builder
		{
			readonly Notification _notification = new Notification();

			public Builder(Context context) { }

			public Builder SetContentTitle(string title) => Set(() => _notification.Title = title);
			public Builder SetContentText(string text) => Set(() => _notification.Text = text);
			/// <summary>
			/// The icon is dropped in this stub, so a notification without one still shows, unlike
			/// Android, which rejects a notification that has no valid small icon.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;

			public Notification Build() => _notification;

			Builder Set(Action set)
			{
				set();
				return this;
			}
		}
	}

	/// <summary>The phone's notification tray, kept by Plugin.LocalNotifications' stand-in: a notification shown prints its line.</summary>
	public class NotificationManager
	{
		public void Notify(int id, Notification notification) =>
			Plugin.LocalNotifications.CrossLocalNotifications.Current.Show(notification.Title, notification.Text, id, DateTime.Now);
	}

	public class Activity : Context
	{
		public Activity() => Window = new Window(this);

		/// <summary>The only activity ends, and with it the app's run on the console screen.</summary>
		public void Finish() => Xamarin.Forms.Platform.Android.ConsoleScreen.Current?.Quit();

		public Window Window { get; }
		public int ThemeResource { get; private set; }

		public Intent Intent { get; set; }

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }

		protected internal virtual void OnNewIntent(Intent intent) { }

		public void SetTheme(int resid) => ThemeResource = Resources.Check(resid, "style");
	}

	public class ActivityManager
	{
		readonly Context _context;

		internal ActivityManager(Context context) => _context = context;

		/// <summary>This process alone: in the foreground while the console screen shows its application.</summary>
		public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo>
		{
			new RunningAppProcessInfo
			{
				ProcessName = _context.PackageName,
				Importance = Xamarin.Forms.Platform.Android.ConsoleScreen.Current?.App != null ? Importance.Foreground : Importance.Background
			}
		};

		public class RunningAppProcessInfo
		{
			public Importance Importance { get; set; }
			public string ProcessName { get; set; }
		}
	}
}
