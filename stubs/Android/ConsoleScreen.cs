// Stand-in for Xamarin.Forms' Android renderers: the console screen prints the current page as numbered lines and takes taps, typing and dialog answers as text commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Runtime;
using Xamarin.Forms.Internals;
using AndroidApplication = Android.App.Application;
using Kanban = Syncfusion.SfKanban.XForms.SfKanban;
using Chart = Syncfusion.SfChart.XForms.SfChart;
using PopupLayout = Syncfusion.XForms.PopupLayout.SfPopupLayout;
using SfListView = Syncfusion.ListView.XForms.SfListView;
using SfListViewItem = Syncfusion.ListView.XForms.ListViewItem;
using SfHeaderItem = Syncfusion.ListView.XForms.HeaderItem;
using SfToggleButton = Syncfusion.XForms.Buttons.ToggleButton;

namespace Xamarin.Forms.Platform.Android
{
	public sealed class ConsoleScreen
	{
		const string Help = "commands: tap N, hold N, drag N K COLUMN, type N TEXT, done N, pick N ITEM, toggle N, row N K, swipe N K, scroll N, pull N, tool NAME, back, up, menu, open URL, scan CODE, network on|off, show, quit; a dialog takes ok, cancel, a button's text or a prompt's text";

		readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		readonly TextWriter _output;
		readonly Thread _main;
		readonly List<object> _dialogs = new List<object>();
		readonly List<(Element Element, Action Tap, List<Action> Rows)> _items = new List<(Element, Action, List<Action>)>();
		readonly List<ToolbarItem> _tools = new List<ToolbarItem>();
		readonly ConditionalWeakTable<PopupLayout, View> _popups = new ConditionalWeakTable<PopupLayout, View>();
		readonly ConditionalWeakTable<ListView, HashSet<object>> _appeared = new ConditionalWeakTable<ListView, HashSet<object>>();
		readonly List<(ListView List, Cell Cell)> _appearing = new List<(ListView, Cell)>();
		HashSet<object> _watched = new HashSet<object>(), _seen;
		List<Page> _shown = new List<Page>(), _path = new List<Page>();
		StringBuilder _text;
		int _pending, _ops;
		long _active, _changed;
		volatile bool _dirty, _quit, _modal;
		bool _drawing, _printed;
		string _last = "";

		public ConsoleScreen(TextWriter output)
		{
			_output = output;
			Current?.Quit();
			Current = this;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(args));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(args));
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Open(args));
			_main = new Thread(Loop) { IsBackground = true, Name = "main" };
			_main.Start();
		}

		public static ConsoleScreen Current { get; private set; }

		public Application App { get; private set; }

		Activity Activity { get; set; }

		/// <summary>The screen as last printed.</summary>
		public string Text => _last;

		public bool IsMainThread => Thread.CurrentThread == _main;

		object Dialog { get { lock (_dialogs) return _dialogs.FirstOrDefault(); } }

		/// <summary>Plays the phone: points HOME at the app's own folder (its data folders, SpecialFolder.Personal and ApplicationData, are made under it), creates the head's
		/// [Application] class and its MainLauncher activity on the main thread and calls their OnCreate.</summary>
		public static ConsoleScreen Launch(Assembly head, string home, TextWriter output)
		{
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("HOME", home);
			Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
			if (CultureInfo.CurrentUICulture.Name == "")
				CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
			global::Android.Content.Context.Package = head;
			global::Android.Content.Context.Reset();
			AndroidEnvironment.Reset();
			var screen = new ConsoleScreen(output);
			var types = head.GetTypes();
			var applicationType = types.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute), false));
			var activityType = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				?? throw new InvalidOperationException(head.GetName().Name + " has no MainLauncher activity");
			screen.Invoke(() =>
			{
				// The application object is built with a zero handle and no Java object behind it.
				// On Android the system itself creates the [Application] class, and then the
				// launcher activity, each backed by a Java object.
				var application = applicationType == null ? new AndroidApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
					: (AndroidApplication)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
				application.OnCreate();
				var label = activityType.GetCustomAttribute<ActivityAttribute>().Label ?? "";
				screen.Print("[launch] " + (label.StartsWith("@string/") ? application.GetString(application.Resources.GetIdentifier(label.Substring(8), "string", null)) : label));
				screen.Activity = (Activity)Activator.CreateInstance(activityType);
				// OnCreate gets a null bundle, as on a first launch, so the activity starts with
				// no saved state to restore.
				screen.Activity.OnCreate(null);
			});
			return screen;
		}

		/// <summary>Shows the application (LoadApplication) and starts it once the activity's OnCreate is over. A new main page replaces the modal pages too, as on Android.</summary>
		public void Show(Application app)
		{
			App = app;
			app.PropertyChanged += (sender, e) =>
			{
				for (var n = app.NavigationProxy.ModalStack.Count; e.PropertyName == nameof(app.MainPage) && n > 0; n--)
					app.NavigationProxy.PopModalAsync(false);
			};
			app.PropertyChanged += Changed;
			app.DescendantAdded += Changed;
			app.DescendantRemoved += Changed;
			app.ModalPushed += Changed;
			app.ModalPopped += Changed;
			Post(app.SendStart);
			Changed();
		}

		/// <summary>Runs commands from the input, one a line, each once the screen has settled, until the input ends or says quit.</summary>
		public void Run(TextReader input, bool echo)
		{
			for (string line = null; ; )
			{
				try { Send(line); }
				catch (Exception e) { Crash(e); }
				if (_quit || (line = input.ReadLine()) == null || line.Trim() == "quit")
					return;
				if (echo)
					Print("> " + line);
			}
		}

		/// <summary>Carries out one command (null: none) on the main thread, waits until the app has settled and returns the screen then.</summary>
		public string Send(string command)
		{
			Volatile.Write(ref _changed, Environment.TickCount64);
			if (command != null)
				Invoke(() =>
				{
					_printed = false;
					Execute(command.Trim());
				});
			Settle();
			Invoke(() => Render(!_printed));
			return _last;
		}

		public void Post(Action action)
		{
			Interlocked.Increment(ref _pending);
			_queue.Add(action);
		}

		public void Invoke(Action action)
		{
			if (IsMainThread)
			{
				action();
				return;
			}
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { action(); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					finally { done.Set(); }
				});
				done.Wait();
			}
			error?.Throw();
		}

		public void Print(string text)
		{
			lock (_output)
			{
				_output.WriteLine(text);
				_output.Flush();
			}
		}

		/// <summary>Ends the run and stops answering dialogs (a later screen takes over).</summary>
		public void Quit()
		{
			_quit = true;
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
		}

		void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new MainContext(this));
			foreach (var action in _queue.GetConsumingEnumerable())
			{
				_active = Environment.TickCount64;
				Guard(action);
				if (Volatile.Read(ref _pending) == 1 && _dirty)
					Guard(() => Render(false));
				Interlocked.Decrement(ref _pending);
			}
		}

		/// <summary>
		/// An exception that escapes a queued action is printed and handed to
		/// AndroidEnvironment.Raise, and the loop then goes on with the next action. On Android, an
		/// exception left uncaught on the main thread ends the process once the crash handlers have
		/// run.
		/// </summary>
		void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Crash(e); }
		}

		/// <summary>An exception the app did not catch: printed, then raised as Android raises it (crash reporters hear of it).</summary>
		void Crash(Exception e)
		{
			Print("[crash] " + e);
			try { AndroidEnvironment.Raise(e); }
			catch (Exception again) { Print("[crash] " + again); }
		}

		/// <summary>Settled: nothing queued or to reprint, and no async void work running, unless a dialog waits for an answer,
		/// nothing ran for 3 s or, under a modal page (which the work may be polling for), nothing changed for 3 s.</summary>
		void Settle()
		{
			for (var start = Environment.TickCount64; ; Thread.Sleep(10))
			{
				var now = Environment.TickCount64;
				if (Volatile.Read(ref _pending) == 0 && !_dirty && (Volatile.Read(ref _ops) <= 0 || Dialog != null || now - _active > 3000
					|| _modal && now - Volatile.Read(ref _changed) > 3000 || now - start > 30000))
					return;
			}
		}

		void Changed(object sender, EventArgs e) => Changed();

		void Changed()
		{
			Volatile.Write(ref _changed, Environment.TickCount64);
			if (_dirty || _drawing && IsMainThread)
				return;
			_dirty = true;
			Post(() => { });
		}

		void Open(object dialog)
		{
			lock (_dialogs)
				_dialogs.Add(dialog);
			Changed();
		}

		void Execute(string line)
		{
			var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			var verb = words.Length == 0 ? "show" : words[0];
			try
			{
				if (Dialog is object dialog && verb != "show")
				{
					Answer(dialog, line);
					return;
				}
				switch (verb)
				{
					case "show": break;
					case "tap": Tap(Item(words)); break;
					case "type": Type(Item(words).Element, words.Length > 2 ? words[2] : ""); break;
					case "done": Done(Item(words).Element); break;
					case "pick": Pick(Item(words).Element, words.Length > 2 ? words[2] : ""); break;
					case "toggle": Toggle(Item(words).Element); break;
					case "hold": Hold(Item(words).Element); break;
					case "drag": Drag(Item(words).Element as Kanban ?? throw new Refusal("not a kanban"), words.Length > 2 ? words[2] : ""); break;
					case "row": Row(Item(words).Rows ?? throw new Refusal("no rows there"), words.Length > 2 ? words[2] : ""); break;
					case "tool": Tool(line.Substring(4).Trim()); break;
					case "scroll": Scroll(Item(words).Element as ListView ?? throw new Refusal("not a list")); break;
					case "swipe": Swipe(Item(words).Element as SfListView ?? throw new Refusal("not a list that swipes"), words.Length > 2 ? words[2] : ""); break;
					case "pull": Pull(Item(words).Element); break;
					case "back": Back(); break;
					case "up": (_path.OfType<NavigationPage>().LastOrDefault(n => ((INavigationPageController)n).StackDepth > 1) ?? throw new Refusal("no [<] here")).PopAsync(); break;
					case "menu": Menu(); break;
					case "open": OpenUrl(line.Substring(4).Trim()); break;
					case "scan": Scan(line.Substring(4).Trim()); break;
					case "network": Xamarin.Essentials.Connectivity.NetworkAccess = words.Length > 1 && words[1] == "off" ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet; break;
					default: throw new Refusal(Help);
				}
			}
			catch (Refusal refusal)
			{
				Print("? " + refusal.Message);
				_printed = true;
			}
		}

		/// <summary>A code held before the phone: the camera view on the screen reads it, else the phone's own scanner broadcasts it as
		/// com.scanner.ACTION_DECODE with the code in the string extra decode_data.</summary>
		void Scan(string code)
		{
			if (_items.Select(i => i.Element).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().FirstOrDefault() is { } camera ? !camera.Scan(code)
				: Activity?.Broadcast(new global::Android.Content.Intent("com.scanner.ACTION_DECODE").PutExtra("decode_data", code)) != true)
				throw new Refusal("no scanner is reading");
		}

		(Element Element, Action Tap, List<Action> Rows) Item(string[] words) =>
			words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= _items.Count ? _items[n - 1] : throw new Refusal("no element " + (words.Length > 1 ? words[1] : "given"));

		void Tap((Element Element, Action Tap, List<Action> Rows) item)
		{
			if (item.Element is VisualElement visual && !visual.IsEnabled)
				throw new Refusal("it is disabled");
			(item.Tap ?? throw new Refusal("nothing to tap there"))();
		}

		void Type(Element element, string text)
		{
			switch (element)
			{
				// The text is set in one step without focusing the field first. Focused and
				// Unfocused never fire, and TextChanged fires once. Typing on Android focuses the
				// field and changes the text a key at a time.
				case InputView input: input.Text = text; break;
				case EntryCell cell: cell.Text = text; break;
				// A date or time is set straight from invariant text in yyyy-MM-dd or hh:mm form,
				// where Android opens a picker dialog. Text that does not parse throws
				// FormatException, which is not a Refusal. It goes back through Invoke to Send, so
				// Run prints it as a crash.
				case DatePicker date: date.Date = DateTime.Parse(text, CultureInfo.InvariantCulture); break;
				case TimePicker time: time.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture); break;
				default: throw new Refusal("cannot type there");
			}
		}

		void Done(Element element)
		{
			switch (element)
			{
				case Entry entry: entry.SendCompleted(); break;
				case Editor editor: editor.SendCompleted(); break;
				case SearchBar search: search.OnSearchButtonPressed(); break;
				default: throw new Refusal("nothing to complete there");
			}
		}

		void Pick(Element element, string text)
		{
			var picker = element as Picker ?? throw new Refusal("not a picker");
			// Android's picker opens a list dialog; here the item is named instead. Its text is
			// matched ignoring case, or else a 1-based number is taken. For items {Red, Blue},
			// both "blue" and "2" give SelectedIndex 1.
			var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase)));
			if (index < 0 && int.TryParse(text, out var k) && k >= 1 && k <= picker.Items.Count)
				index = k - 1;
			picker.SelectedIndex = index >= 0 ? index : throw new Refusal("no item " + text);
		}

		void Toggle(Element element)
		{
			switch (element)
			{
				case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
				case CheckBox box: box.IsChecked = !box.IsChecked; break;
				case SwitchCell cell: cell.On = !cell.On; break;
				case SfToggleButton button: button.SendClicked(); break;
				default: throw new Refusal("nothing to toggle there");
			}
		}

		/// <summary>Swipes the K-th row of the list (counted as its rows are); its swipe template's views show in the row.</summary>
		void Swipe(SfListView list, string k)
		{
			var rows = ((ILayoutController)list).Children.OfType<SfListViewItem>().Where(i => !(i is SfHeaderItem)).ToList();
			if (!list.SwipeItem(int.TryParse(k, out var n) && n >= 1 && n <= rows.Count ? rows[n - 1].ItemData : throw new Refusal("no row " + k)))
				throw new Refusal("the row does not swipe");
		}

		/// <summary>Pulls the list down: a ListView refreshes itself, any other list the RefreshView around it, as its renderer sets IsRefreshing.</summary>
		void Pull(Element element)
		{
			if (element is ListView list)
				list.BeginRefresh();
			else
				((IElementController)(Refresher(element) ?? throw new Refusal("not a list to pull"))).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
		}

		static RefreshView Refresher(Element e) => e == null || e is RefreshView ? (RefreshView)e : Refresher(e.Parent);

		/// <summary>A long press: the element's long-press commands (MR.Gestures layouts) run.</summary>
		void Hold(Element element)
		{
			var commands = new[] { "LongPressingCommand", "LongPressedCommand" }.Select(name => element.GetType().GetProperty(name)?.GetValue(element) as System.Windows.Input.ICommand).Where(c => c != null).ToList();
			if (commands.Count == 0)
				throw new Refusal("nothing to hold there");
			commands.ForEach(c => c.Execute(null));
		}

		/// <summary>Drags the K-th card of the kanban (counted as its rows) onto the column with that title.</summary>
		void Drag(Kanban kanban, string args)
		{
			var words = args.Split(new[] { ' ' }, 2);
			var cards = kanban.Columns.SelectMany(c => (c.Content as StackLayout)?.Children.Skip(1) ?? Enumerable.Empty<View>()).ToList();
			var card = int.TryParse(words[0], out var k) && k >= 1 && k <= cards.Count ? cards[k - 1] : throw new Refusal("no card " + words[0]);
			kanban.MoveItem(card.BindingContext, kanban.Columns.FirstOrDefault(c => string.Equals(c.Title, words.Length > 1 ? words[1] : "", StringComparison.OrdinalIgnoreCase)) ?? throw new Refusal("no column " + (words.Length > 1 ? words[1] : "")));
		}

		void Row(List<Action> rows, string k) => (int.TryParse(k, out var n) && n >= 1 && n <= rows.Count ? rows[n - 1] : throw new Refusal("no row " + k))();

		void Tool(string name)
		{
			var item = _tools.FirstOrDefault(t => string.Equals(ToolName(t), name, StringComparison.OrdinalIgnoreCase)) ?? throw new Refusal("no toolbar item " + name);
			((IMenuItemController)item).Activate();
		}

		/// <summary>The back key: the top modal page handles it or is popped; else the main page handles it (a navigation page pops).</summary>
		void Back()
		{
			var modal = App?.NavigationProxy.ModalStack.LastOrDefault();
			if (modal != null && !modal.SendBackButtonPressed())
				App.MainPage.Navigation.PopModalAsync();
			else if (modal == null && App?.MainPage?.SendBackButtonPressed() != true)
				Print("(back: nothing to go back to, the app would close)");
		}

		/// <summary>Scrolled to the end: the last row appears again (a list pages on that).</summary>
		void Scroll(ListView list)
		{
			var cells = list.TemplatedItems;
			if (cells.Count > 0)
				list.SendCellAppearing(cells[cells.Count - 1]);
		}

		/// <summary>A web view on the screen navigates to the address; else the address comes to the activity as an ActionView intent (a tapped link).</summary>
		void OpenUrl(string url)
		{
			if (_items.Select(i => i.Element).OfType<WebView>().FirstOrDefault() is WebView web)
			{
				var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
				web.SendNavigating(navigating);
				if (!navigating.Cancel)
					web.Source = url;
			}
			else
				Activity?.OnNewIntent(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView) { DataString = url });
		}

		void Menu()
		{
			var flyout = _path.OfType<FlyoutPage>().LastOrDefault() ?? throw new Refusal("no menu here");
			flyout.IsPresented = !flyout.IsPresented;
		}

		void Answer(object dialog, string line)
		{
			bool Is(string text) => text != null && string.Equals(line, text, StringComparison.OrdinalIgnoreCase);
			switch (dialog)
			{
				case AlertArguments alert:
					if (!Is(alert.Accept) && !Is(alert.Cancel) && !Is("ok") && !Is("cancel"))
						throw new Refusal("answer the alert: ok or cancel");
					alert.SetResult(alert.Accept != null && (Is(alert.Accept) || Is("ok") && !Is(alert.Cancel)));
					break;
				case ActionSheetArguments sheet:
					var choice = sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).FirstOrDefault(Is);
					sheet.SetResult(choice != null || Is("cancel") ? choice ?? sheet.Cancel : throw new Refusal("answer with one of the buttons or cancel"));
					break;
				case PromptArguments prompt:
					prompt.SetResult(Is(prompt.Cancel) || Is("cancel") ? null : Is(prompt.Accept) || Is("ok") ? prompt.InitialValue ?? "" : line);
					break;
			}
			lock (_dialogs)
				_dialogs.Remove(dialog);
			Changed();
		}

		void Render(bool force)
		{
			_dirty = false;
			Lifecycle();
			var text = Draw();
			if (force || text != _last)
			{
				_printed = true;
				Print(_last = text);
			}
			// ItemAppearing fires only once per list for each distinct binding context, and only
			// after the screen has printed. On Android it fires again whenever a row scrolls back
			// into view.
			_appearing.ForEach(a => a.List.SendCellAppearing(a.Cell));
			_appearing.Clear();
		}

		Page Root => App == null ? null : App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage;

		/// <summary>Pages that leave the screen disappear, pages that come on it (with both halves of a flyout page) appear and are platform-enabled, so their dialogs are sent.</summary>
		void Lifecycle()
		{
			var shown = new List<Page>();
			void Add(Page page)
			{
				if (page == null)
					return;
				shown.Add(page);
				if (page is FlyoutPage flyout)
				{
					Add(flyout.Flyout);
					Add(flyout.Detail);
				}
				else
					Add((page as IPageContainer<Page>)?.CurrentPage);
			}
			Add(Root);
			foreach (var page in _shown.Except(shown).Reverse())
				page.SendDisappearing();
			_shown = shown;
			foreach (var page in shown)
			{
				page.IsPlatformEnabled = true;
				page.SendAppearing();
			}
		}

		string Draw()
		{
			_drawing = true;
			_seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
			_text = new StringBuilder();
			_items.Clear();
			_tools.Clear();
			_path = new List<Page>();
			try
			{
				for (var page = Root; page != null; page = page is FlyoutPage flyout ? (flyout.IsPresented && !((IFlyoutPageController)flyout).ShouldShowSplitMode ? flyout.Flyout : flyout.Detail) : (page as IPageContainer<Page>)?.CurrentPage)
					_path.Add(page);
				_modal = App.NavigationProxy.ModalStack.Count > 0;
				if (_path.Count == 0)
					return "== (no page) ==\n";
				var marks = (_path.OfType<NavigationPage>().Any(n => ((INavigationPageController)n).StackDepth > 1) ? " [<]" : "")
					+ (_path.OfType<FlyoutPage>().Any() ? " [menu]" : "") + (_path.Any(p => p.IsBusy) ? " (busy)" : "");
				var title = _path.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
				Line(0, $"== {(title == null ? "" : title + " ")}({_path.Last().GetType().Name}){marks} ==");
				foreach (var page in _path)
				{
					Watch(page);
					Watch(page.ToolbarItems);
					_tools.AddRange(page.ToolbarItems);
				}
				_tools.ForEach(Watch);
				if (_tools.Count > 0)
					Line(0, "toolbar: " + string.Join(" | ", _tools.Select(t => ToolName(t) + (t.IsEnabled ? "" : " (off)"))));
				foreach (var page in _path)
					if (page is TabbedPage tabs)
						Tabs(tabs.Children, tabs.CurrentPage, p => tabs.CurrentPage = p);
					else if (page is CarouselPage carousel)
						Tabs(carousel.Children, carousel.CurrentPage, p => carousel.CurrentPage = p);
				foreach (var split in _path.OfType<FlyoutPage>().Where(f => ((IFlyoutPageController)f).ShouldShowSplitMode))
					View((split.Flyout as ContentPage)?.Content, 0, null);
				View((_path.Last() as ContentPage)?.Content, 0, null);
				if (Dialog is object dialog)
					DrawDialog(dialog);
				return _text.ToString();
			}
			finally
			{
				foreach (var o in _watched.Except(_seen))
				{
					if (o is INotifyPropertyChanged p)
						p.PropertyChanged -= Changed;
					if (o is INotifyCollectionChanged c)
						c.CollectionChanged -= Changed;
				}
				_watched = _seen;
				_drawing = false;
			}
		}

		void Watch(object o)
		{
			if (o == null || !_seen.Add(o) || _watched.Contains(o))
				return;
			if (o is INotifyPropertyChanged p)
				p.PropertyChanged += Changed;
			if (o is INotifyCollectionChanged c)
				c.CollectionChanged += Changed;
		}

		void Line(int depth, string text) => _text.Append(' ', depth * 2).AppendLine((text ?? "").Replace("\r", "").Replace("\n", " / "));

		void Add(Element element, int depth, string text, Action tap, List<Action> rows = null)
		{
			_items.Add((element, tap, rows));
			var off = element is VisualElement v && !v.IsEnabled || element is Cell c && !c.IsEnabled || element is MenuItem m && !m.IsEnabled;
			Line(depth, $"{_items.Count}. {text}{(off ? " (off)" : "")}");
		}

		void Tabs<T>(IList<T> pages, T current, Action<T> select) where T : Page
		{
			foreach (var page in pages)
			{
				Watch(page);
				Add(page, 0, "tab: " + page.Title + (page == current ? " *" : ""), () => select(page));
			}
		}

		static Element Tappable(Element e) => e == null || (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Any() == true ? e : Tappable(e.Parent);

		void View(Element element, int depth, Action tap)
		{
			if (element == null || element is VisualElement visual && !visual.IsVisible)
				return;
			Watch(element);
			if (element is WebView page && FormScript.Of(page) is View form)
			{
				View(form, depth, tap);
				return;
			}
			var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
			var own = taps?.Count > 0 ? () => taps.ForEach(t => t.SendTapped((View)element)) : (Action)null;
			// On Android a tap a child takes reaches the MR.Gestures layout around it too.
			var outer = element.GetType().Namespace != "MR.Gestures" && Tappable(element.Parent)?.GetType().Namespace == "MR.Gestures" ? tap : null;
			tap = own != null && outer != null ? own + outer : own ?? tap;
			var label = (element as Label)?.FormattedText?.Spans.Aggregate("", (text, span) => text + span.Text) ?? (element as Label)?.Text;
			var text = element switch
			{
				Label _ => string.IsNullOrEmpty(label) && own == null ? null : label,
				SfToggleButton button => (button.IsChecked == true ? "[x] " : "[ ] ") + button.Text,
				Button button => $"[{(string.IsNullOrEmpty(button.Text) ? Source(button.ImageSource) : button.Text)}]",
				ImageButton button => $"[{Source(button.Source)}]",
				InputView input => (input is Editor ? "editor: " : input is SearchBar ? "search: " : "entry: ") + (string.IsNullOrEmpty(input.Text) ? $"({input.Placeholder})"
					: input is Entry entry && entry.IsPassword ? new string('*', input.Text.Length) : $"\"{input.Text}\""),
				Switch toggle => "switch: " + (toggle.IsToggled ? "on" : "off"),
				CheckBox box => box.IsChecked ? "[x]" : "[ ]",
				Picker picker => $"picker {picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(none)")} {{{string.Join(" | ", picker.Items)}}}",
				DatePicker date => "date: " + date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
				TimePicker time => "time: " + time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture),
				Image image when own != null || image.Parent is Page => $"({Source(image.Source)})",
				ActivityIndicator busy when busy.IsRunning => "(busy)",
				ZXing.Net.Mobile.Forms.ZXingScannerView camera when camera.IsScanning => "(camera)",
				WebView web => "web: " + ((web.Source as UrlWebViewSource)?.Url ?? (web.Source is HtmlWebViewSource ? "html" : "")),
				_ => null
			};
			if (text != null)
			{
				Watch((element as Picker)?.ItemsSource);
				Add(element, depth, text, element switch
				{
					Switch _ or CheckBox _ or SfToggleButton _ => () => Toggle(element),
					Button button => button.SendClicked,
					ImageButton button => button.SendClicked,
					Label _ or Image _ => tap,
					_ => null
				});
				return;
			}
			var rows = new List<Action>();
			switch (element)
			{
				case ListView list:
					var templated = list.TemplatedItems;
					Watch(list.ItemsSource);
					Add(list, depth, "list", null, rows);
					View(list.HeaderElement, depth + 1, null);
					void Item(Cell cell, int group, int index)
					{
						Row(rows, depth + 1, () => { if (group < 0) list.NotifyRowTapped(index, cell); else list.NotifyRowTapped(group, index, cell); });
						Cell(cell, depth + 2, rows.Last());
						if (_appeared.GetOrCreateValue(list).Add(cell.BindingContext))
							_appearing.Add((list, cell));
					}
					for (var g = 0; g < templated.Count; g++)
					{
						if (!list.IsGroupingEnabled)
						{
							Item(templated[g], -1, g);
							continue;
						}
						var group = ((ITemplatedItemsList<Cell>)templated).GetGroup(g);
						Line(depth + 1, "group:");
						Cell(group.HeaderContent, depth + 2, null);
						for (var i = 0; i < group.Count; i++)
							Item(group[i], g, i);
					}
					View(list.FooterElement, depth + 1, null);
					break;
				case TableView table:
					Watch(table.Root);
					Add(table, depth, "table", null, rows);
					for (var s = 0; s < table.Model.GetSectionCount(); s++)
					{
						Watch(table.Root[s]);
						Line(depth + 1, "section: " + table.Model.GetSectionTitle(s));
						for (var r = 0; r < table.Model.GetRowCount(s); r++)
						{
							int section = s, row = r;
							rows.Add(() => table.Model.RowSelected(section, row));
							Cell(table.Model.GetCell(s, r), depth + 2, rows.Last());
						}
					}
					break;
				case SfListView list:
					Add(list, depth, "list", null, rows);
					foreach (var item in ((ILayoutController)list).Children.OfType<SfListViewItem>())
					{
						if (!(item is SfHeaderItem))
							Row(rows, depth + 1, () => list.TapItem(item.ItemData));
						View(item.Content, depth + 2, item is SfHeaderItem ? null : rows.Last());
						if (item.SwipeView != null)
						{
							Line(depth + 1, "swiped:");
							View(item.SwipeView, depth + 2, null);
						}
					}
					break;
				case Kanban kanban:
					Add(kanban, depth, "kanban", null, rows);
					foreach (var column in kanban.Columns)
					{
						Line(depth + 1, "column: " + column.Title);
						foreach (var card in (column.Content as StackLayout)?.Children.Skip(1) ?? Enumerable.Empty<View>())
						{
							Row(rows, depth + 2, () => kanban.TapItem(card.BindingContext));
							View(card, depth + 3, rows.Last());
						}
					}
					break;
				case Chart chart:
					object Value(object item, string path) => item?.GetType().GetProperty(path ?? "")?.GetValue(item);
					Add(chart, depth, "chart: " + chart.Title.Text, null, rows);
					foreach (var series in chart.Series)
						foreach (var (item, index) in (series.ItemsSource ?? new object[0]).Cast<object>().Select((item, index) => (item, index)))
						{
							rows.Add(() => chart.SelectDataPoint(index));
							Line(depth + 1, $"row {rows.Count}: {Value(item, series.XBindingPath)} = {Value(item, series.YBindingPath)}");
						}
					break;
				case PopupLayout popup:
					View(popup.Content, depth, tap);
					Popup(popup, depth);
					break;
				case Layout layout:
					if (own != null)
						Add(layout, depth++, "(tap)", own);
					foreach (var child in ((ILayoutController)layout).Children)
						View(child, depth, tap);
					break;
			}
		}

		/// <summary>A row of a list-like view: its content follows, and `row N K` or a tap on anything in it taps it.</summary>
		void Row(List<Action> rows, int depth, Action tap)
		{
			rows.Add(tap);
			Line(depth, $"row {rows.Count}:");
		}

		void Cell(Cell cell, int depth, Action tap)
		{
			if (cell == null)
				return;
			Watch(cell);
			switch (cell)
			{
				case ViewCell view: View(view.View, depth, tap); break;
				case SwitchCell toggle: Add(toggle, depth, $"switch {toggle.Text}: {(toggle.On ? "on" : "off")}", () => Toggle(toggle)); break;
				case EntryCell entry: Add(entry, depth, $"entry {entry.Label}: " + (string.IsNullOrEmpty(entry.Text) ? $"({entry.Placeholder})" : $"\"{entry.Text}\""), null); break;
				case TextCell text: Add(text, depth, text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail), tap); break;
			}
			foreach (var action in cell.ContextActions)
			{
				Watch(action);
				Add(action, depth, $"(menu {action.Text})", ((IMenuItemController)action).Activate);
			}
		}

		/// <summary>An open popup shows its template's content, realised once while it stays open, and its buttons.</summary>
		void Popup(PopupLayout popup, int depth)
		{
			var view = popup.PopupView;
			if (!popup.IsOpen)
			{
				_popups.Remove(popup);
				return;
			}
			if (!_popups.TryGetValue(popup, out var content) && view.ContentTemplate?.CreateContent() is View created)
			{
				created.BindingContext = popup.BindingContext;
				_popups.Add(popup, content = created);
			}
			Line(depth, "-- popup: " + view.HeaderTitle);
			View(content, depth + 1, null);
			Add(popup, depth + 1, $"[{view.AcceptButtonText ?? "OK"}]", popup.Accept);
			if (view.AppearanceMode == Syncfusion.XForms.PopupLayout.AppearanceMode.TwoButton)
				Add(popup, depth + 1, $"[{view.DeclineButtonText ?? "Cancel"}]", popup.Decline);
		}

		void DrawDialog(object dialog)
		{
			string Buttons(params string[] buttons) => string.Join(" ", buttons.Where(b => b != null).Select(b => $"[{b}]"));
			var (kind, title, message, buttons) = dialog switch
			{
				AlertArguments alert => ("alert", alert.Title, alert.Message, Buttons(alert.Accept, alert.Cancel)),
				ActionSheetArguments sheet => ("choose", sheet.Title, null, Buttons(new[] { sheet.Destruction }.Concat(sheet.Buttons).Append(sheet.Cancel).ToArray())),
				PromptArguments prompt => ("prompt", prompt.Title, prompt.Message, $"({prompt.Placeholder}) \"{prompt.InitialValue}\" " + Buttons(prompt.Accept, prompt.Cancel)),
				_ => default
			};
			Line(0, $"-- {kind}: {title}");
			if (message != null)
				Line(1, message);
			Line(1, buttons);
		}

		static string ToolName(ToolbarItem item) => string.IsNullOrEmpty(item.Text) ? Source(item.IconImageSource) : item.Text;

		static string Source(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? "image";

		sealed class Refusal : Exception
		{
			public Refusal(string message) : base(message) { }
		}

		sealed class MainContext : SynchronizationContext
		{
			readonly ConsoleScreen _screen;

			public MainContext(ConsoleScreen screen) => _screen = screen;

			public override void Post(SendOrPostCallback d, object state) => _screen.Post(() => d(state));

			public override void Send(SendOrPostCallback d, object state) => _screen.Invoke(() => d(state));

			/// <summary>Counts the async void methods running, so that a command's screen waits for them.</summary>
			public override void OperationStarted() => Interlocked.Increment(ref _screen._ops);

			public override void OperationCompleted() => Interlocked.Decrement(ref _screen._ops);

			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
