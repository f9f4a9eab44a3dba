/*
 * Hosts a form.io form inside a hybrid web view and answers the page script's bridge calls by
 * routing them to the form repository. Each bridge message is a JSON object whose "eventCode"
 * selects autocomplete, custom-event, add-content or download-content handling. Any other code,
 * including a missing one, is treated as a form submission. Replies go back as JSON whose
 * lowercase keys are copied from the repository's uppercase keys. The toolbar "Perform" button
 * runs script functions in the page, and a successful submission closes the modal page and
 * broadcasts "FormioApproved" through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Newtonsoft.Json;
using SmartManager.Helpers;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Text = Common.CoreStandard.Tools.Text;
using FormInitializationResult = SmartManager.Model.FormInitializationResult;
using FormioSubmitResult = SmartManager.Model.FormioSubmitResult;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.View
{
    public partial class FormIoTaskApprovePage : FormIoTaskApprovePageXaml
    {
        /// <summary>
        /// Overwritten with the Success flag of every submission handled by the bridge callback, so
        /// it reflects only the latest attempt and stays false until one is made.
        /// </summary>
        public bool FormSubmitResult;

        public FormIoTaskApprovePage(FormioTaskApproveViewModel viewModel) : base(viewModel)
        {
            // Must run before hybridWebView is touched, because the XAML loader creates that named
            // element.
            InitializeComponent();

            // Captured by the bridge closure: its FormCode keys every repository call, and its
            // Properties travel with the submission.
            FormInitializationResult form = viewModel.FormInitializationResult;

            hybridWebView.Navigating += whileNavigating;

            // The callback receives the raw JSON string from the page and returns a string to it.
            // Nested JSON values deserialize into Json.NET token objects and are passed to the
            // repository unchanged.
            hybridWebView.RegisterAction(async data =>
            {
                Dictionary < string, object > resultData = JsonConvert.DeserializeObject < Dictionary < string, object >> (data);

                // A missing eventCode yields an empty string, which matches no branch and so falls
                // through to the submission path.
                string eventCode = resultData.TryGetValue("eventCode", out var codeData) ? codeData.ToString() : string.Empty;

                if (Text.CompareEx(eventCode, "autocomplete"))
                {
                    // Absent keys get neutral defaults: empty strings, zero rows, and the literal
                    // text "{}" for the submission.
                    Dictionary<string, object> arg = new Dictionary<string, object>
                    {
                        ["FIELDID"] = resultData.TryGetValue("key", out var key) ? key : string.Empty,
                        ["TABLENAME"] = resultData.TryGetValue("dataTable", out var dataTable) ? dataTable : string.Empty,
                        ["FIELDNAME"] = resultData.TryGetValue("dataTableFieldName", out var dataTableFieldName) ? dataTableFieldName : string.Empty,
                        ["FIELDCODE"] = resultData.TryGetValue("dataTableFieldCode", out var dataTableFieldCode) ? dataTableFieldCode : string.Empty,
                        ["ADDITIONALCONDITION"] = resultData.TryGetValue("additionalCondition", out var additionalCondition) ? additionalCondition : string.Empty,
                        ["COUNTROETOSELECT"] = resultData.TryGetValue("countRowToSelect", out var countRowToSelect) ? countRowToSelect : 0,
                        ["SEARCHVALUE"] = resultData.TryGetValue("searchValue", out var searchValue) ? searchValue : string.Empty,
                        ["SUBMISSION"] = resultData.TryGetValue("submission", out var submission) ? submission : @"{}"
                    };

                    var itemAutocompleteResult = await Repository.FormioRepository.ItemAutocomplete(form.FormCode, arg);

                    Dictionary<string, object> lo = itemAutocompleteResult;

                    // Keys missing from the repository reply become null here and serialize as
                    // JSON null for the script.
                    var readyResult = new Dictionary<string, object>()
                    {
                        ["mostSuitableValue"] = lo.TryGetValue("MOSTSUITABLEVALUE", out var mostSuitableValue) ? mostSuitableValue : null,
                        ["values"] = lo.TryGetValue("VALUES", out var values) ? values : null
                    };


                    string autocompleteInfo = JsonConvert.SerializeObject(readyResult);
                    return autocompleteInfo;
                }
                else if (Text.CompareEx(eventCode, "customEvent"))
                {
                    // Device size is fixed at "md" for every custom event rather than taken from
                    // the message.
                    Dictionary<string, object> arg = new Dictionary<string, object>()
                    {
                        ["EVENTCODE"] = resultData.TryGetValue("customEventCode", out var customEventCode) ? customEventCode : string.Empty,
                        ["COMPONENTS"] = resultData.TryGetValue("components", out var components) ? components : null,
                        ["SUBMISSION"] = resultData.TryGetValue("submission", out var submission) ? submission : null,
                        ["PARAMS"] = resultData.TryGetValue("params", out var @params) ? @params : null,
                        ["DISPLAY"] = resultData.TryGetValue("display", out var display) ? display : null,
                        ["SETTINGS"] = resultData.TryGetValue("settings", out var settings) ? settings : null,
                        ["DEVICESIZETYPE"] = "md"
                    };

                    Dictionary<string, object> customEventResult = await Repository.FormioRepository.CallCustomEvent(form.FormCode, arg);

                    Dictionary<string, object> lo = customEventResult;

                    // Missing SUCCESS reads as false and missing messages as empty strings, so the
                    // script always receives every key.
                    var readyResult = new Dictionary<string, object>
                    {
                        ["success"] = lo.TryGetValue("SUCCESS", out var success) ? success : false,
                        ["successMessage"] = lo.TryGetValue("SUCCESSMESSAGE", out var successMessage) ? successMessage : string.Empty,
                        ["errorMessage"] = lo.TryGetValue("ERRORMESSAGE", out var errorMessage) ? errorMessage : string.Empty,
                        ["display"] = lo.TryGetValue("DISPLAY", out var resultDisplay) ? resultDisplay : string.Empty,
                        ["settings"] = lo.TryGetValue("SETTINGS", out var resultSettings) ? resultSettings : null,
                        ["components"] = lo.TryGetValue("COMPONENTS", out var resultComponents) ? resultComponents : null,
                        ["submission"] = lo.TryGetValue("SUBMISSION", out var resultSubmission) ? resultSubmission : null,
                        ["properties"] = lo.TryGetValue("PROPERTIES", out var properties) ? properties : null
                    };

                    string successInfo = JsonConvert.SerializeObject(readyResult);
                    return successInfo;
                }
                else if (Text.CompareEx(eventCode, "addContent"))
                {
                    // Unlike the other branches, this request uses the script's own lowercase key
                    // names.
                    Dictionary<string, object> arg = new Dictionary<string, object>()
                    {
                        ["fileName"] = resultData.TryGetValue("fileName", out var fileName) ? fileName : string.Empty,
                        ["storage"] = resultData.TryGetValue("storage", out var storage) ? storage : string.Empty,
                        ["params"] = resultData.TryGetValue("params", out var @params) ? @params : null
                    };

                    Dictionary<string, object> addContentResult = await Repository.FormioRepository.AddContent(form.FormCode, arg);

                    Dictionary<string, object> lo = addContentResult;

                    var readyResult = new Dictionary<string, object>
                    {
                        ["success"] = lo.TryGetValue("SUCCESS", out var success) ? success : false,
                        ["url"] = lo.TryGetValue("URL", out var url) ? url : string.Empty,
                        ["params"] = lo.TryGetValue("PARAMS", out var resultParams) ? resultParams : null
                    };

                    string successInfo = JsonConvert.SerializeObject(readyResult);
                    return successInfo;
                }
                else if (Text.CompareEx(eventCode, "downloadContent"))
                {
                    // A file name is mandatory. Without one the branch replies with an empty
                    // string and makes no request.
                    string fileName = string.Empty;
                    if (resultData.TryGetValue("fileName", out var objAddedFileName))
                    {
                        fileName = Text.Convert(objAddedFileName);
                    }

                    if (string.IsNullOrEmpty(fileName))
                    {
                        return string.Empty;
                    }

                    string fileUrl = string.Empty;
                    if (resultData.TryGetValue("url", out var objAddedFileUrl))
                    {
                        fileUrl = Text.Convert(objAddedFileUrl);
                    }

                    // Two routes exist. With a URL supplied, the file is fetched directly and the
                    // reply wraps the local RequestResult and echoes the URL. Without one, the
                    // repository is first asked for a URL.
                    if (!string.IsNullOrEmpty(fileUrl))
                    {
                        RequestResult rs = await downloadContent(fileName, fileUrl);

                        Dictionary<string, object> arg = new Dictionary<string, object>()
                        {
                            ["requestResult"] = rs,
                            ["downloadContentParams"] = new Dictionary<string, object>()
                            {
                                ["url"] = fileUrl
                            }
                        };

                        string readyResult = JsonConvert.SerializeObject(arg);

                        return readyResult;
                    }
                    else
                    {
                        Dictionary<string, object> arg = new Dictionary<string, object>()
                        {
                            ["fileName"] = fileName,
                            ["storage"] = resultData.TryGetValue("storage", out var storage) ? storage : string.Empty,
                            ["params"] = resultData.TryGetValue("params", out var @params) ? @params : null
                        };

                        var downloadResult = await Repository.FormioRepository.DownloadContent(form.FormCode, arg);
                        // Null-conditional access lets a null reply or missing params resolve to a
                        // null URL, which ends in an empty-string reply.
                        fileUrl = downloadResult?.DownloadContentParams?.Url;

                        if (string.IsNullOrEmpty(fileUrl))
                        {
                            return string.Empty;
                        }

                        // The local download result is ignored here. The script receives the
                        // repository's reply even if saving the file was refused or failed.
                        await downloadContent(fileName, fileUrl);

                        string readyResult = JsonConvert.SerializeObject(downloadResult);

                        return readyResult;
                    }


                }

                //Run data                
                string submissionDataSerialize = resultData.TryGetValue("submissionData", out var findedData) ? findedData.ToString() : null;
               
                // Any message not handled above reaches this call, with a null payload when
                // "submissionData" is absent.
                FormioSubmitResult requestResult = await Repository.FormioRepository.SubmitFormIo(form.FormCode, submissionDataSerialize, form.Properties);

                FormSubmitResult = requestResult.Success;
                //End run data

                if (requestResult.Success)
                {
                    // Navigation and alerts are queued on the main thread and not awaited, so the
                    // JSON reply returns before the page closes or the alert appears.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopModalAsync();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(Properties.Resources.Error, requestResult.ErrorMessage, "OK");
                    });
                }

                Dictionary<string, object> arg2 = new Dictionary<string, object>()
                {
                    ["success"] = requestResult.Success,
                    ["successMessage"] = requestResult.SuccessMessage,
                    ["errorMessage"] = requestResult.ErrorMessage
                };

                string result = JsonConvert.SerializeObject(arg2);

                if (requestResult.Success)
                {
                    // A null Submission is broadcast as a null string rather than the text "null".
                    string submissionResult = Equals(requestResult.Submission, null)
                        ? null
                        : JsonConvert.SerializeObject(requestResult.Submission);
                    // Send runs before Unsubscribe, so the subscriber registered under
                    // Settings.MessagingSubscriber receives this approval but none sent later.
                    MessagingCenter.Send(ApplicationBase.Current, "FormioApproved", submissionResult);

                    MessagingCenter.Unsubscribe<ApplicationBase, string>(Settings.MessagingSubscriber, "FormioApproved");
                }

                return result;
            });

            // Set after the action is registered, so the bridge handler exists before the form is
            // handed to the view.
            hybridWebView.FormInitializationResult = form;

            ToolbarItem performItem = new ToolbarItem
            {
                Text = Properties.Resources.Perform
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                performItem.Priority = -1;
            }

            performItem.Clicked += onPerformTapped;
            ToolbarItems.Add(performItem);
        }

        /// <summary>
        /// Cancels any navigation whose URL contains "GetFile.ashx" (case-sensitive match), keeping
        /// the web view on the form instead of leaving for that URL.
        /// </summary>
        private void whileNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("GetFile.ashx"))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Saves a remote file into the documents folder and tells the user where it went. The
        /// returned RequestResult keeps Success false unless the file name passes the folder check
        /// and the downloader returns a path.
        /// </summary>
        async Task<RequestResult> downloadContent(string fileName, string fileUrl)
        {
            RequestResult result = new RequestResult();

            string pathStore = DependencyService.Get<IFileSystemHelper>().GetDocumentsFolderPath();

            // Rejects names such as "../x" that would resolve outside the documents folder, before
            // any network request is made.
            if (!isInsideFolder(pathStore, fileName))
            {
                return result;
            }

            string filePath = await FileDownloader.DownloadFile(pathStore, fileName,
                fileUrl, false, false);

            if (string.IsNullOrEmpty(filePath))
            {
                return result;
            }

            // On iOS the user is shown a folder label rather than the raw sandbox path. Other
            // platforms show the full saved path.
            string fileTarget;

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    fileTarget = filePath;
                    break;

                case Device.iOS:
                    fileTarget = "Documents (iTunes)";
                    break;
                default:
                    fileTarget = filePath;
                    break;
            }

            // The alert is queued on the main thread and not awaited, so the result is returned
            // immediately.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await UserDialogs.Instance.AlertAsync(Properties.Resources.FileSavedIn + " " + fileTarget, null);
            });

            result.Success = true;

            return result;
        }

        /// <summary>
        /// Returns true only when fileName, combined with baseFolder and normalized, stays under
        /// that folder. For base "/data/docs", "a.pdf" gives "/data/docs/a.pdf" and passes, while
        /// "../etc/x" gives "/data/etc/x" and fails. A rooted name such as "/etc/x" replaces the
        /// base in Path.Combine and also fails.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string fileName)
        {
            try
            {
                // The trailing separator is appended so a sibling like "/data/docs2/x" cannot pass
                // the prefix test against "/data/docs". An empty base falls back to the current
                // directory.
                string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                    + System.IO.Path.DirectorySeparatorChar;
                string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
                // An ordinal comparison means case differences in the path count as outside the
                // folder.
                return fullPath.StartsWith(basePath, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                // Malformed paths that make GetFullPath or Combine throw are treated as outside
                // the folder.
                return false;
            }
        }

        /// <summary>
        /// Runs the page's trySubmit() script and discards its return value, then asks
        /// canSubmitT(). Any answer other than "+" shows a toast about required characteristics.
        /// </summary>
        private async void onPerformTapped(object sender, EventArgs e)
        {
           string canSubmit;

           try
           {
               string result = await hybridWebView.EvaluateJavaScriptAsync("trySubmit()");

               canSubmit = await hybridWebView.EvaluateJavaScriptAsync("canSubmitT()");

               if (!Common.CoreStandard.Tools.Text.CompareEx(canSubmit, "+"))
               {
                   UserDialogs.Instance.Toast(Properties.Resources.MustBeRequiredCharacteristics);
               }
           }
           catch (Exception)
           {

           }
        }

    }

    /// <summary>
    /// Gives the partial XAML page a non-generic base by fixing BaseContentPage's view model type
    /// to FormioTaskApproveViewModel.
    /// </summary>
    public class FormIoTaskApprovePageXaml : BaseContentPage<FormioTaskApproveViewModel>
    {
        public FormIoTaskApprovePageXaml(FormioTaskApproveViewModel viewModel) : base(viewModel)
        {
        }
    }
}
