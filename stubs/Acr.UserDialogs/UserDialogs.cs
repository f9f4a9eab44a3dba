// Stand-in for Acr.UserDialogs: dialogs go to Xamarin.Forms' own page dialogs, toasts and loading lines to the console.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum ToastPosition { Top, Bottom }

    public enum InputType { Default, Phone, Password }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;
        public string Message { get; set; }
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public Action<bool> OnAction { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public InputType InputType { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        void Toast(string message, TimeSpan? dismissTimer = null);
        void Toast(ToastConfig config);
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        void Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default);
        Task<PromptResult> PromptAsync(PromptConfig config);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }

    class FormsUserDialogs : IUserDialogs
    {
        IProgressDialog _loading;

        static Page Page => Application.Current.MainPage;

        /// <summary>
        /// Writes to the console and ignores dismissTimer, unlike Acr.UserDialogs, which shows a
        /// toast on screen for that time.
        /// </summary>
        public void Toast(string message, TimeSpan? dismissTimer = null) => Console.Out.WriteLine("[toast] " + message);

        public void Toast(ToastConfig config) => Toast(config.Message);

        public void Alert(string message, string title = null, string okText = null) => AlertAsync(message, title, okText);

        public Task AlertAsync(string message, string title = null, string okText = null) => Page.DisplayAlert(title, message, okText ?? "OK");

        public async void Confirm(ConfirmConfig config) =>
            config.OnAction?.Invoke(await ConfirmAsync(config.Message, null, config.OkText, config.CancelText));

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
            Page.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel");

        /// <summary>
        /// cancelToken is ignored in this stub, unlike Acr.UserDialogs, where cancelling it
        /// dismisses the sheet.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
            Page.DisplayActionSheet(title, cancel, destructive, buttons);

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default) =>
            PromptAsync(new PromptConfig { Message = message, Title = title, OkText = okText, CancelText = cancelText, Placeholder = placeholder, InputType = inputType });

        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            // Password falls to the default keyboard with no masking, unlike Acr.UserDialogs,
            // which hides the typed text.
            var text = await Page.DisplayPromptAsync(config.Title, config.Message, config.OkText ?? "OK", config.CancelText ?? "Cancel", config.Placeholder,
                keyboard: config.InputType == InputType.Phone ? Keyboard.Telephone : Keyboard.Default, initialValue: config.Text ?? "");
            return new PromptResult(text != null, text);
        }

        /// <summary>
        /// onCancel and cancelText are ignored and nothing appears on screen, unlike
        /// Acr.UserDialogs, which shows a progress dialog with a cancel button.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null)
        {
            var loading = new ProgressDialog { Title = title };
            loading.Show();
            return loading;
        }

        public void ShowLoading(string title = null) => _loading = Loading(title);

        public void HideLoading() => _loading?.Hide();

        class ProgressDialog : IProgressDialog
        {
            string _title;
            bool _shown;

            public string Title
            {
                get => _title;
                set { _title = value; if (_shown) Show(); }
            }

            public void Show()
            {
                _shown = true;
                Console.Out.WriteLine("[loading] " + _title);
            }

            public void Hide() => _shown = false;

            public void Dispose() => Hide();
        }
    }
}
