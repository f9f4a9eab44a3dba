/*
 * Shows a message page with a title and text, and lets a caller run a callback when the page
 * disappears.
 */
using System;
using Common.CoreStandard.ViewModel;
using SmartManager.ViewModel;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessagePage : MessagePageXaml
	{
		public Func<object> OnDisappearingEvent;
		public MessagePage(string title, string message)
		{
			InitializeComponent();
			// A null title or message becomes an empty string.
			Title = title??string.Empty;
			messageLabel.Text = message ?? string.Empty;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Runs after the base handling. A null callback is skipped, and its return value is
			// ignored.
			OnDisappearingEvent?.Invoke();
		}
	}

	public class MessagePageXaml : BaseContentPage<MessagePageViewModel> { }
}
