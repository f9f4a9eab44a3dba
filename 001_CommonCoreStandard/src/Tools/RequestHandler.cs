/*
 * Turns a request result into feedback for the user and returns a flag object the caller can
 * branch on. A null result returns IsNull, a failed one shows an error and returns HasError, and a
 * successful one shows a success message and returns a result with neither flag set. The result's
 * own message takes priority over the default message in the parameters, and if both are empty
 * nothing is shown. The display helpers are async void, so HandleRequestResult returns before any
 * dialog or toast appears.
 */
using Acr.UserDialogs;
using Common.CoreStandard.Properties;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Threading.Tasks;

using ApplicationBase = Common.CoreStandard.ApplicationBase;
using RequestHandlingResult = Common.CoreStandard.Tools.RequestHandling.RequestHandlingResult;
using RequestHandlingParameters = Common.CoreStandard.Tools.RequestHandling.RequestHandlingParameters;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// Обработчик запросов;
    /// </summary>
    public static class RequestHandler
    {
        /// <summary>
        /// Handles the request result.
        /// </summary>
        /// <param name="requestHandlingParameters">Request handling parameters.</param>
        public static RequestHandlingResult HandleRequestResult(RequestHandlingParameters requestHandlingParameters)
        {
            // Checked first so that reading Success below cannot hit a null result; in this case
            // no message is shown at all.
            if (requestHandlingParameters.RequestResult == null)
            {
                return new RequestHandlingResult { IsNull = true };
            }

            if (!requestHandlingParameters.RequestResult.Success)
            {
                // The error display is started but not awaited, so the HasError result is returned
                // at once.
                tryShowError(requestHandlingParameters);
                return new RequestHandlingResult { HasError = true };
            }

            tryShowSuccess(requestHandlingParameters);
            return new RequestHandlingResult();
        }

        /// <summary>
        /// IsHtmlErrorMessage chooses how the error is rendered, and the same fallback order
        /// applies in both branches: the result's ErrorMessage, then DefaultErrorMessage, then
        /// nothing.
        /// </summary>
        private static void tryShowError(RequestHandlingParameters requestHandlingParameters)
        {
            if (requestHandlingParameters.IsHtmlErrorMessage)
            {
                if (!string.IsNullOrEmpty(requestHandlingParameters.RequestResult?.ErrorMessage))
                {
                    htmlErrorMessage(requestHandlingParameters.RequestResult.ErrorMessage, requestHandlingParameters.IsAwaitingClosureOnErrorMessage);
                }
                else if (!string.IsNullOrEmpty(requestHandlingParameters.DefaultErrorMessage))
                {
                    htmlErrorMessage(requestHandlingParameters.DefaultErrorMessage, requestHandlingParameters.IsAwaitingClosureOnErrorMessage);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(requestHandlingParameters.RequestResult?.ErrorMessage))
                {
                    showErrorMessage(requestHandlingParameters.RequestResult.ErrorMessage, requestHandlingParameters.IsAwaitingClosureOnErrorMessage);
                }
                else if (!string.IsNullOrEmpty(requestHandlingParameters.DefaultErrorMessage))
                {
                    showErrorMessage(requestHandlingParameters.DefaultErrorMessage, requestHandlingParameters.IsAwaitingClosureOnErrorMessage);
                }
            }
        }

        /// <summary>
        /// The success path never uses the HTML popup; it always goes through showMessage.
        /// </summary>
        private static void tryShowSuccess(RequestHandlingParameters requestHandlingParameters)
        {
            if (!string.IsNullOrEmpty(requestHandlingParameters.RequestResult?.SuccessMessage))
            {
                showMessage(requestHandlingParameters.RequestResult.SuccessMessage, requestHandlingParameters.IsAwaitingClosureOnSuccessMessage);
            }
            else if (!string.IsNullOrEmpty(requestHandlingParameters.DefaultSuccessMessage))
            {
                showMessage(requestHandlingParameters.DefaultSuccessMessage, requestHandlingParameters.IsAwaitingClosureOnSuccessMessage);
            }
        }

        /// <summary>
        /// After a 400 ms delay, shows a blocking alert when the user must close the message,
        /// otherwise a toast. Awaiting the alert only holds up this method's own continuation, not
        /// the caller.
        /// </summary>
        private static async void showMessage(string message, bool isAwaitingClosure)
        {
            await Task.Delay(400);
            if (isAwaitingClosure)
            {
                await UserDialogs.Instance.AlertAsync(message);
            }
            else
            {
                UserDialogs.Instance.Toast(message);
            }
        }

        private static async void showErrorMessage(string message, bool isAwaitingClosure)
        {
            await Task.Delay(400);
            if (isAwaitingClosure)
            {
                await UserDialogs.Instance.AlertAsync(message);
            }
            else
            {
                // A message too long for a toast is shown as an alert even when no closure was
                // asked for. Example: an 80-character error is an alert on Android (limit 50) but
                // a toast elsewhere (limit 150).
                var maxLength = Xamarin.Forms.Device.RuntimePlatform == "Android"
                    ? 50
                    : 150;

                // The test is strictly greater, so a message of exactly maxLength characters still
                // goes to a toast.
                if (message.Length > maxLength)
                {
                    await UserDialogs.Instance.AlertAsync(message);
                }
                else
                {
                    UserDialogs.Instance.Toast(message);
                }
            }
        }

        /// <summary>
        /// Runs synchronously with no delay, unlike the two plain-text helpers, and uses the same
        /// platform limits as showErrorMessage.
        /// </summary>
        private static void htmlErrorMessage(string message, bool isAwaitingClosure)
        {
            if (!isAwaitingClosure)
            {
                var maxLength = Xamarin.Forms.Device.RuntimePlatform == "Android"
                    ? 50
                    : 150;

                // The test is strictly less, so here a message of exactly maxLength characters
                // opens the popup instead of a toast. For example, a 50-character message on
                // Android opens the popup.
                if (message.Length < maxLength)
                {
                    UserDialogs.Instance.Toast(message);
                    return;
                }
            }
            // Header, accept button and border all take the application's CancelColor, so the
            // popup is styled as an error.
            var popupViewStyle = new PopupStyle
            {
                HeaderBackgroundColor = ApplicationBase.Current.CancelColor,
                HeaderFontSize = 18,
                HeaderTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HeaderTextColor = Xamarin.Forms.Color.White,
                AcceptButtonTextColor = Xamarin.Forms.Color.White,
                AcceptButtonBackgroundColor = ApplicationBase.Current.CancelColor,
                CornerRadius = 2,
                BorderColor = ApplicationBase.Current.CancelColor,
                BorderThickness = 1
            };

            // The label renders the message as HTML and sits inside a scroll view, so long markup
            // stays readable within the full-screen popup.
            var scrollView = new Xamarin.Forms.ScrollView
            {
                Content = new Xamarin.Forms.StackLayout
                {
                    Children = { new Xamarin.Forms.Label { Text = message, TextType = Xamarin.Forms.TextType.Html } },
                    Padding = new Xamarin.Forms.Thickness(5)
                }
            };

            // The same scrollView instance is both the layout's Content and the object returned by
            // ContentTemplate.
            var popupLayout = new SfPopupLayout
            {
                PopupView =
                {
                    IsFullScreen = true,
                    Margin = 5,
                    ShowCloseButton = true,
                    HeaderTitle = "Ошибка!",
                    PopupStyle = popupViewStyle,
                    AnimationMode = AnimationMode.SlideOnBottom,
                    AppearanceMode = AppearanceMode.OneButton,
                    AutoSizeMode = AutoSizeMode.Both,
                    ContentTemplate = new Xamarin.Forms.DataTemplate(() => scrollView),
                    AcceptButtonText = Resources.Ok
                },
                Content = scrollView
            };

            popupLayout.Show(false);
        }
    }
}
