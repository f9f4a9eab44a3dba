/*
 * A WebView that lets page script call back into app code synchronously. RegisterAction stores a
 * single async callback, Cleanup drops it, and InvokeAction runs it, blocks until it finishes and
 * returns its string. The Uri bindable property and FormInitializationResult carry the page's
 * address and form data alongside the control.
 */
using System;
using System.Threading.Tasks;

using Common.CoreStandard.Helpers;

using FormioEngineStandard.Model;

using Xamarin.Forms;

namespace FormioEngineStandard.Controls
{
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri",
            typeof(string), typeof(HybridWebView), default(string));

        private Func<string, Task<string>> action;

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public FormInitializationResult FormInitializationResult { get; set; }

        public void RegisterAction(Func<string, Task<string>> callback) => action = callback;

        public void Cleanup() => action = null;

        /// <summary>
        /// Returns "error" when no callback is registered or data is null. On Android the callback
        /// is started on the main thread, and its result or exception is relayed through a
        /// TaskCompletionSource that RunSync waits on. On other platforms RunSync awaits the
        /// callback directly.
        /// </summary>
        public string InvokeAction(string data)
        {
            if (action == null || data == null) return "error";

            if (Device.RuntimePlatform == Device.Android)
                return AsyncHelpers.RunSync(() =>
                {
                    var tcs = new TaskCompletionSource<string>();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var result = await action.Invoke(data);
                            tcs.SetResult(result);
                        }
                        catch (Exception ex)
                        {
                            tcs.SetException(ex);
                        }
                    });
                    return tcs.Task;
                });
            else
                return AsyncHelpers.RunSync(async () =>
                {
                    var result = await action.Invoke(data);
                    return result;
                });
        }
    }
}
