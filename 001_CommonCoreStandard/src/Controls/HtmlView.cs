/*
 * Turns Text from HTML into plain label text on each change. It collects the distinct decoded href
 * values, collapses whitespace, turns line breaks and closing block tags into newlines, strips the
 * other tags and decodes entities. A tap recognizer is attached only while there are links. A tap
 * sends "OpenBrowserUri" through MessagingCenter, at once for one link or after an action sheet
 * for several.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Label showing HTML as plain text; a tap on it opens its link (a choice of links if there are several).
	/// </summary>
	public class HtmlView : Label
	{
		/// <summary>
		/// Hides Label.TextProperty so that the raw HTML is kept here while base.Text holds the
		/// rendered text.
		/// </summary>
		public static new readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(HtmlView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((HtmlView)bindable).render());

		static readonly Regex LinkRegex = new Regex("<a\\s[^>]*href\\s*=\\s*[\"']([^\"']*)[\"'][^>]*>", RegexOptions.IgnoreCase);
		static readonly Regex LineBreakRegex = new Regex("<br\\s*/?>|</(p|div|li|h\\d|tr)>", RegexOptions.IgnoreCase);
		static readonly Regex TagRegex = new Regex("<[^>]*>");

		readonly TapGestureRecognizer _linkTap = new TapGestureRecognizer();
		List<string> _links = new List<string>();

		public HtmlView()
		{
			_linkTap.Tapped += async (sender, args) =>
			{
				// Cancelling the sheet returns the cancel text, which is not among the links, so
				// nothing is opened.
				var link = _links.Count == 1 ? _links[0]
					: await Application.Current.MainPage.DisplayActionSheet(null, Properties.Resources.Cancel, null, _links.ToArray());
				if (_links.Contains(link))
					MessagingCenter.Send(ApplicationBase.Current, "OpenBrowserUri", link);
			};
		}

		public new string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		void render()
		{
			var html = Text ?? string.Empty;
			_links = LinkRegex.Matches(html).Cast<Match>().Select(match => WebUtility.HtmlDecode(match.Groups[1].Value)).Distinct().ToList();
			// Text without tags skips the stripping and keeps its own newlines, but still gets the
			// blank-line limit and the trim.
			if (TagRegex.IsMatch(html))
			{
				// Whitespace is collapsed first so that newlines in the source do not survive;
				// then breaks become "\n" and the other tags are removed. Example: "<p>a</p>
				// <p>b</p>" becomes "a\n b\n".
				var text = TagRegex.Replace(LineBreakRegex.Replace(Regex.Replace(html, "\\s+", " "), "\n"), string.Empty);
				// Non-breaking spaces become plain spaces after decoding, and spaces around each
				// newline are removed, so "a\n b\n" becomes "a\nb\n".
				html = Regex.Replace(WebUtility.HtmlDecode(text).Replace('\u00A0', ' '), " *\n *", "\n");
			}
			// Runs of three or more newlines shrink to one blank line, and the result is trimmed,
			// giving "a\nb" in the example.
			base.Text = Regex.Replace(html, "\n{3,}", "\n\n").Trim();
			if (_links.Count == 0)
				GestureRecognizers.Remove(_linkTap);
			else if (!GestureRecognizers.Contains(_linkTap))
				GestureRecognizers.Add(_linkTap);
		}
	}
}
