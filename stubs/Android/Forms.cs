// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init's platform services and FormsAppCompatActivity, which shows the application on the console screen.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(Context activity, Bundle bundle)
		{
			var screen = ConsoleScreen.Current ?? new ConsoleScreen(Console.Out);
			Load(activity.GetType().Assembly);
			Device.PlatformServices = new PlatformServices(screen);
			Device.Info = new PhoneInfo();
			// The idiom comes from the IDIOM variable, Phone when it is unset or unknown, unlike
			// Xamarin.Forms on Android, which derives it from the device's screen.
			Device.SetIdiom(Enum.TryParse(Environment.GetEnvironmentVariable("IDIOM"), true, out TargetIdiom idiom) ? idiom : TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
		}

		/// <summary>Loads the assemblies that the head references, as Android does from its package, so that DependencyService finds their [Dependency] classes.</summary>
		static void Load(Assembly assembly)
		{
			foreach (var name in assembly.GetReferencedAssemblies())
				if (AppDomain.CurrentDomain.GetAssemblies().All(a => a.GetName().Name != name.Name))
					Load(Assembly.Load(name));
		}

		sealed class PlatformServices : IPlatformServices
		{
			static readonly HttpClient Http = new HttpClient();
			readonly ConsoleScreen _screen;

			public PlatformServices(ConsoleScreen screen) => _screen = screen;

			public bool IsInvokeRequired => !_screen.IsMainThread;
			public string RuntimePlatform => Device.Android;
			/// <summary>
			/// Always Light here, whereas Xamarin.Forms on Android follows the system's night mode.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;

			public void BeginInvokeOnMainThread(Action action) => _screen.Post(action);

			public Ticker CreateTicker() => new InstantTicker(_screen);

			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

			public string GetHash(string input) => GetMD5Hash(input);

			public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
			{
				NamedSize.Micro => 10,
				NamedSize.Small => 14,
				NamedSize.Medium => 17,
				NamedSize.Large => 22,
				NamedSize.Header => 96,
				NamedSize.Title => 24,
				NamedSize.Subtitle => 16,
				NamedSize.Caption => 12,
				_ => 14
			};

			public Color GetNamedColor(string name) => Color.Default;

			public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
			{
				var response = await Http.GetAsync(uri, cancellationToken);
				return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
			}

			public IIsolatedStorageFile GetUserStoreForApplication() =>
				new IsolatedStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), ".config", ".isolated-storage"));

			/// <summary>
			/// The URI is only printed, where Xamarin.Forms on Android starts an activity to open
			/// it.
			/// </summary>
			public void OpenUriAction(Uri uri) => _screen.Print("[open] " + uri);

			public void StartTimer(TimeSpan interval, Func<bool> callback) =>
				Task.Delay(interval).ContinueWith(t => _screen.Post(() => { if (callback()) StartTimer(interval, callback); }));

			public void QuitApplication() => _screen.Quit();

			/// <summary>
			/// Nothing native is measured as Xamarin.Forms does: height is fixed at 20 and width is
			/// 8 per character plus 16 for a Label or Button text, so a Button "OK" asks for
			/// min(widthConstraint, 32).
			/// </summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
				new SizeRequest(new Size(Math.Min(widthConstraint, 8 * ((view as Label)?.Text ?? (view as Button)?.Text ?? "").Length + 16), 20));
		}

		/// <summary>Animations finish at once: XF skips the ticker while SystemEnabled is false, and anything still inserted gets one step that covers it.</summary>
		sealed class InstantTicker : Ticker
		{
			readonly ConsoleScreen _screen;

			public InstantTicker(ConsoleScreen screen) => _screen = screen;

			public override bool SystemEnabled => false;

			protected override void EnableTimer() => _screen.Post(() => SendSignals(3600000L));

			protected override void DisableTimer() { }
		}

		sealed class PhoneInfo : DeviceInfo
		{
			public override Size PixelScreenSize => new Size(1080, 1920);
			public override Size ScaledScreenSize => new Size(360, 640);
			public override double ScalingFactor => 3;
		}

		sealed class IsolatedStore : IIsolatedStorageFile
		{
			readonly string _root;

			public IsolatedStore(string root) => Directory.CreateDirectory(_root = root);

			string Full(string path) => Path.Combine(_root, path);

			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
		}

		sealed class SystemResourcesProvider : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary
			{
				{ Device.Styles.TitleStyleKey, Style(NamedSize.Title) },
				{ Device.Styles.SubtitleStyleKey, Style(NamedSize.Subtitle) },
				{ Device.Styles.BodyStyleKey, Style(NamedSize.Default) },
				{ Device.Styles.ListItemTextStyleKey, Style(NamedSize.Default) },
				{ Device.Styles.ListItemDetailTextStyleKey, Style(NamedSize.Small) },
				{ Device.Styles.CaptionStyleKey, Style(NamedSize.Caption) }
			};

			static Style Style(NamedSize size) =>
				new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		public static int ToolbarResource { get; set; }
		public static int TabLayoutResource { get; set; }

		/// <summary>Inflates the toolbar and tab layouts that were set (their ids must exist) and shows the application.</summary>
		protected void LoadApplication(Application application)
		{
			foreach (var layout in new[] { ToolbarResource, TabLayoutResource }.Where(id => id != 0))
				Resources.Check(layout, "layout");
			ConsoleScreen.Current.Show(application);
		}
	}
}
