// Stand-in for the form.io page (index.html with formio.js) that a hybrid web view shows: the console screen draws the form's components
// as entries and buttons; the page keeps the submission's data, answers the functions the app evaluates (trySubmit(), canSubmitT()) and
// sends its events (autocomplete when an autocomplete field is done, customEvent, addContent with the file named by PICKED_FILE,
// downloadContent, submit) as JSON to the view's registered action (InvokeAction), as the page's script does.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
	static class FormScript
	{
		const string Strategy = "FormioEngineStandard.Strategy.Formio";
		static readonly ConditionalWeakTable<WebView, StackLayout> pages = new ConditionalWeakTable<WebView, StackLayout>();

		/// <summary>The form's views for a web view that was given a form (a FormInitializationResult with Components), else null.</summary>
		public static View Of(WebView web)
		{
			if (pages.TryGetValue(web, out var page))
				return page;
			object form = null;
			for (var type = web.GetType(); form == null && type != null; type = type.BaseType)
				form = type.GetProperty("FormInitializationResult", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)?.GetValue(web);
			string text(string name) => form?.GetType().GetProperty(name)?.GetValue(form) as string;
			if (!(parse(text("Components")) is JsonArray components))
				return null;
			var data = parse(text("Submission"))?["data"] as JsonObject ?? new JsonObject();
			var status = new Label();
			page = new StackLayout();
			pages.Add(web, page);
			bool valid() => components.All(c => !((bool?)c["validate"]?["required"] ?? false) || !string.IsNullOrWhiteSpace(data[(string)c["key"]]?.ToString()));
			void draw()
			{
				page.Children.Clear();
				foreach (var c in components.OfType<JsonObject>())
				{
					var key = (string)c["key"];
					var label = (string)c["label"] + (((bool?)c["validate"]?["required"] ?? false) ? " *" : "");
					switch ((string)c["type"])
					{
						case "button":
							page.Children.Add(button(label, () => send(new JsonObject { ["eventCode"] = "customEvent", ["strategyTypeName"] = Strategy + "CustomEventStrategy",
								["customEventCode"] = (string)c["event"], ["components"] = components.ToJsonString(), ["submission"] = new JsonObject { ["data"] = data.DeepClone() }.ToJsonString(),
								["params"] = text("Properties"), ["display"] = "form" }, reply =>
								{
									if (parse((string)reply?["submission"])?["data"] is JsonObject changed)
										data = changed;
									status.Text = (string)reply?["errorMessage"];
								})));
							break;
						case "file":
							page.Children.Add(new Label { Text = label });
							foreach (var file in (data[key] as JsonArray ?? new JsonArray()).Select(f => (string)f["name"]))
								page.Children.Add(button("Download " + file, () => send(new JsonObject { ["eventCode"] = "downloadContent", ["strategyTypeName"] = Strategy + "DownloadStrategy",
									["fileName"] = file, ["storage"] = "url", ["params"] = text("Properties") }, reply => { })));
							page.Children.Add(button("Add a file", () => addFile(key)));
							break;
						default:
							page.Children.Add(new Label { Text = label });
							var entry = new Entry { Text = data[key]?.ToString() };
							entry.TextChanged += (s, e) => data[key] = (string)c["type"] == "number" && decimal.TryParse(e.NewTextValue, out var n) ? n : (JsonNode)e.NewTextValue;
							if ((string)c["dataSrc"] == "autocomplete")
								entry.Completed += (s, e) => send(new JsonObject { ["eventCode"] = "autocomplete", ["strategyTypeName"] = Strategy + "AutocompleteStrategy", ["key"] = key,
									["dataTable"] = (string)c["data"]?["table"], ["dataTableFieldName"] = (string)c["data"]?["fieldName"], ["dataTableFieldCode"] = (string)c["data"]?["fieldCode"],
									["countRowToSelect"] = 5, ["searchValue"] = entry.Text, ["submission"] = new JsonObject { ["data"] = data.DeepClone() }.ToJsonString() },
									reply => data[key] = (string)reply?["mostSuitableValue"]?[(string)c["data"]?["fieldName"]] ?? entry.Text);
							page.Children.Add(entry);
							break;
					}
				}
				page.Children.Add(status);
			}
			Button button(string label, Action clicked)
			{
				var result = new Button { Text = label };
				result.Clicked += (s, e) => clicked();
				return result;
			}
			// The page's script runs beside the app: its calls reach the action off the main thread, their replies come back on it.
			void send(JsonObject message, Action<JsonNode> replied)
			{
				var context = SynchronizationContext.Current;
				context?.OperationStarted();
				Task.Run(() => web.GetType().GetMethod("InvokeAction")?.Invoke(web, new object[] { message.ToJsonString() }) as string).ContinueWith(t =>
				{
					replied(t.IsCompletedSuccessfully ? parse(t.Result) : null);
					draw();
					context?.OperationCompleted();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
			void addFile(string key)
			{
				var path = Environment.GetEnvironmentVariable("PICKED_FILE");
				if (string.IsNullOrEmpty(path) || !File.Exists(path))
					return;
				send(new JsonObject { ["eventCode"] = "addContent", ["strategyTypeName"] = Strategy + "AddContentStrategy", ["fileName"] = Path.GetFileName(path), ["storage"] = "url", ["params"] = text("Properties") }, reply =>
				{
					var url = (string)reply?["url"];
					if (string.IsNullOrEmpty(url))
						return;
					using (var client = new HttpClient())
					using (var content = new ByteArrayContent(File.ReadAllBytes(path)))
						url = (string)parse(client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result)?["url"];
					var files = data[key] as JsonArray ?? (JsonArray)(data[key] = new JsonArray());
					files.Add(new JsonObject { ["name"] = Path.GetFileName(path), ["url"] = url, ["storage"] = "url" });
				});
			}
			((IWebViewController)web).EvaluateJavaScriptRequested += script =>
			{
				if (script.StartsWith("trySubmit(") && valid())
					send(new JsonObject { ["eventCode"] = "submit", ["strategyTypeName"] = Strategy + "SubmitStrategy", ["submissionData"] = new JsonObject { ["data"] = data.DeepClone() }.ToJsonString() },
						reply => status.Text = (string)reply?["errorMessage"]);
				// No script is run: canSubmitT( gets "+" or "-" from the required-field check and
				// any other script gets "null", where a real web view would evaluate it in the
				// page.
				return Task.FromResult(script.StartsWith("canSubmitT(") ? (valid() ? "+" : "-") : "null");
			};
			draw();
			return page;
		}

		static JsonNode parse(string json)
		{
			try { return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json); }
			catch (System.Text.Json.JsonException) { return null; }
		}
	}
}
