/*
 * Builds a code-only error page: a centred text saying the server can't be reached, and a button
 * that dismisses it.
 */
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Modal page shown when a web-service call fails; its button closes it.
    /// </summary>
    public class ExceptionPage : ContentPage
    {
        public ExceptionPage()
        {
            Title = AppResources.Error;

            // The AutomationId lets UI tests find the button.
            var backButton = new Button { Text = AppResources.Back, AutomationId = "BackButton" };
            // The button pops the top of the modal stack, so the page is meant to be pushed with
            // PushModalAsync.
            backButton.Clicked += async (sender, e) => await Navigation.PopModalAsync();

            Content = new StackLayout
            {
                Padding = 20,
                Spacing = 20,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = AppResources.UnableConnectToServer, HorizontalTextAlignment = TextAlignment.Center },
                    backButton
                }
            };
        }
    }
}
