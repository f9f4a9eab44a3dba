/*
 * A Xamarin.Forms page hosts a hybrid web view that shows a form and receives JSON action messages
 * from its script. Each message names a strategy type, which the activator resolves. The strategy
 * then runs with the form code, the form properties and the message data. Its callback records the
 * submit outcome. On success it notifies the view model, broadcasts the serialized submission once
 * and unsubscribes the shared subscriber; on failure it shows an alert. A toolbar button asks the
 * page script to submit and then asks whether submission is possible.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms.Xaml;

namespace FormioEngineStandard.View
{
    public partial class FormioPage : FormioPageXaml
    {
        private Strategy.FormioActionStrategyActivator _formioActionStrategyActivator;

        /// <summary>
        /// Set by the submit callback to the last result's success flag, and false until a
        /// submission has completed.
        /// </summary>
        public bool FormSubmitResult;

        public FormioPage(ViewModel.FormioViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            var formInitializationResult = viewModel.FormInitializationResult;

            // Navigation to URLs containing GetFile.ashx is cancelled, so the web view never
            // leaves the form to open them.
            hybridWebView.Navigating += whileNavigating;

            _formioActionStrategyActivator = new Strategy.FormioActionStrategyActivator();

            hybridWebView.RegisterAction(async (data) =>
            {
                var additionParams = Newtonsoft.Json.JsonConvert
                    .DeserializeObject<Dictionary<string, object>>(data);
                var eventCode = additionParams.TryGetValue("eventCode", out var code)
                    ? code.ToString() : string.Empty;

                var strategyTypeName = additionParams.TryGetValue("strategyTypeName", out var st)
                    ? st.ToString() : string.Empty;
                // A message with no strategy name, or one the activator cannot resolve, gets an
                // empty string back instead of an exception.
                if (string.IsNullOrEmpty(strategyTypeName)) return string.Empty;

                var strategy = _formioActionStrategyActivator.GetStrategy(strategyTypeName);
                if (strategy == null) return string.Empty;

                var formioActionStrategyParams = new Strategy.FormioActionStrategyParams
                {
                    FormCode = formInitializationResult.FormCode,
                    FormProperties = formInitializationResult.Properties,
                    Data = additionParams,
                    AfterFormSubmitAction = (formioSubmitResult) =>
                    {
                        FormSubmitResult = formioSubmitResult.Success;
                        if (formioSubmitResult.Success)
                        {
                            ViewModel.AfterFormSubmitSuccessAction?.Invoke(formioSubmitResult);

                            var json = formioSubmitResult.Submission == null
                                ? null : Newtonsoft.Json.JsonConvert.SerializeObject(formioSubmitResult.Submission);
                            Xamarin.Forms.MessagingCenter
                                .Send(Common.CoreStandard.ApplicationBase.Current, Tools.Messages.FormioApproved, json);
                            // After this unsubscribe, later approvals reach that subscriber only
                            // if it subscribes again.
                            Xamarin.Forms.MessagingCenter.Unsubscribe<Common.CoreStandard.ApplicationBase, string>(
                                Helpers.Settings.MessagingSubscriber, Tools.Messages.FormioApproved);
                        }
                        else
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert(Properties.Resources.Error, formioSubmitResult.ErrorMessage, "OK");
                            });
                    }
                };

                // Whatever the strategy returns is sent back to the script as the reply to its
                // message.
                var result = await strategy.Exec(formioActionStrategyParams);

                return result;
            });
            hybridWebView.FormInitializationResult = formInitializationResult;

            var item = new Xamarin.Forms.ToolbarItem { Text = ViewModel.PerformButtonName };
            // A priority of -1 is set only on iOS, which changes where the item sits among the
            // toolbar items.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                item.Priority = -1;
            item.Clicked += onPerformTapped;
            ToolbarItems.Add(item);
        }

        private void whileNavigating(object sender, Xamarin.Forms.WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("GetFile.ashx"))
                e.Cancel = true;
        }

        private async void onPerformTapped(object sender, EventArgs e)
        {
            // Any script evaluation error is swallowed, so a failed tap shows nothing to the user.
            try
            {
                await hybridWebView.EvaluateJavaScriptAsync($"trySubmit()");

                var js = await hybridWebView.EvaluateJavaScriptAsync($"canSubmitT()");

                // The script answers "+" when the form can be submitted; any other answer shows
                // the required-fields toast.
                if (!Common.CoreStandard.Tools.Text.CompareEx(js, "+"))
                    Acr.UserDialogs.UserDialogs.Instance.Toast(Properties.Resources.MustBeRequiredCharacteristics);
            }
            catch (Exception) { }
        }
    }
}
