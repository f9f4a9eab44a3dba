/*
 * Creates and edits tasks (resolutions) under a parent document, case or task, and uploads and
 * signs their attachments. The constructors fill the user list, create an empty performer list and
 * set a default plan time; the parent constructors also turn off adding to a case. AddTask creates
 * one task per performer. AddTaskNewScheme creates a single task with co-executors and observers
 * and then uploads the staged attachments. SaveResolution edits existing resolutions and passes
 * the remaining performers to AddTask. Each attachment goes through AttachmentRepository, then
 * SignAttachment downloads the file, signs its bytes and uploads the signature, and the local
 * Realm cache is updated.
 */
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using EUSignStandardCommon;
using Realms;
using SmartManager.Helpers;
using SmartManager.Interfaces;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Model.TaskKey;
using SmartManager.Properties;
using SmartManager.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.CoreStandard.Model;
using Common.CoreStandard.ViewModel;
using DetailViewModel = SmartManager.ViewModel.DetailViewModel;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.ViewModel
{
    public class AddTaskViewModel: TaskViewModelBase
    {
        private Realm _realm = RealmHelper.GetInstance();
        public bool ForCase;
        /// <summary>
        /// Existing resolutions that SaveResolution matches against Performers by PerformerId; this
        /// must be set before SaveResolution runs.
        /// </summary>
        public IEnumerable<ResolutionViewModel> Resolutions;
        public bool HasResponsible;
        /// <summary>
        /// Parts of the parent document's key; a non-empty ParentArso makes new tasks attach to the
        /// document instead of to a case or task.
        /// </summary>
        public string ParentArso;
        public string ParentKeyValue;
        public string ParentKidCopy;
        /// <summary>
        /// Parent task id passed to every task-creation call; it is 0 unless the parentId
        /// constructor set it.
        /// </summary>
        public int ParentId;
        /// <summary>
        /// Stays -1 until a responsible performer's task is added or their resolution is matched;
        /// after that it holds that task or resolution Id.
        /// </summary>
        public int ResponsibleResolutionId = -1;

        private bool _allowAddCase = true;

        public AddTaskViewModel()
        {
            var allUsers = _realm.All<UserInfo>().ToList().OrderBy(i => i.Name);
            AllUsers.Reset(allUsers.Select(info => info.ToUser()).ToList());
            Performers = new ObservableCollectionFast<ResolutionPerformerViewModel>();

            ButtonText = Resources.Add;

            Title = Resources.NewTask;
            // The default plan time is one day and one hour ahead, cut to the whole hour: created
            // at 14:37, it becomes 15:00 the next day.
            var planTime = DateTime.Now.AddDays(1).AddHours(1);
            DatePlan = new DateTime(planTime.Year,
                planTime.Month,
                planTime.Day,
                planTime.Hour, 0, 0);
        }
        /// <summary>
        /// Used for a task under a document; adding the task to a case is turned off.
        /// </summary>
        public AddTaskViewModel(string parentArso, string parentKeyValue, string parentKidCopy) : this()
        {
            ParentArso = parentArso;
            ParentKeyValue = parentKeyValue;
            ParentKidCopy = parentKidCopy;
            AllowAddCase = false;
        }

        /// <summary>
        /// Used for a subtask of parentId; adding to a case is turned off.
        /// </summary>
        public AddTaskViewModel(int parentId) : this()
        {
            ParentId = parentId;
            AllowAddCase = false;
        }

        public ICommand DeleteCommand { get; set; }

        public bool AllowAddCase
        {
            get => _allowAddCase;
            set => SetPropertyChanged(ref _allowAddCase, value);
        }

        /// <summary>
        /// Creates one task per performer. The result is false if any add fails; DateAdd reflects
        /// the last successful add.
        /// </summary>
        public async Task<bool> AddTask(IEnumerable<ResolutionPerformerViewModel> performers = null)
        {
            var addTaskResult = new TaskResult();
            var anyFailed = false;
            ISourceKey taskKey;
            // Key order: a document parent comes first, then a case with a positive Id, and
            // otherwise this task's own Id.
            if (!string.IsNullOrEmpty(ParentArso))
                taskKey = new DocumentKey(ParentArso, ParentKeyValue, ParentKidCopy);
            else if (Case != null && Case.Id > 0)
                taskKey = new CaseKey(Case.Id);
            else
                taskKey = new TaskKey(Id);
            // Performers passed in (SaveResolution passes the unmatched ones) replace the full
            // Performers list.
            foreach (var performer in performers ?? Performers)
            {
                addTaskResult = await TaskRepository.AddTask(taskKey, performer.Id, ResolutionText, DatePlan,
                                      ResolutionDescription, ParentId, performer.NeedApprove, false);
                // A positive AttachmentId means the new task came with an attachment, so the
                // signing helper is called for the new task Id.
                if (addTaskResult.AttachmentId > 0)
                {
                    await SignHelper.CheckAndSignTask(addTaskResult.Id);
                }
                    
                // This is set whether or not the add succeeded, so a failed add still leaves that
                // result's Id here.
                if(performer.IsResponsible)
                {
                    ResponsibleResolutionId = addTaskResult.Id;
                }
                if (addTaskResult.Success)
                {
                    DateAdd = DateTime.Now;
                }
                else
                {
                    anyFailed = true;
                }

            }
            // The last result's Success is combined with anyFailed; with no performers, the result
            // is the Success of a freshly constructed TaskResult.
            return addTaskResult.Success && !anyFailed;
        }
        
        public async Task<bool> AddTaskNewScheme()
        {
            ISourceKey taskKey;

            // Same key order as in AddTask.
            if (!string.IsNullOrEmpty(ParentArso))
                taskKey = new DocumentKey(ParentArso, ParentKeyValue, ParentKidCopy);
            else if (Case != null && Case.Id > 0)
                taskKey = new CaseKey(Case.Id);
            else
                taskKey = new TaskKey(Id);
            // Creates one task for the single Performer, with co-executors and observers sent as
            // participants.
            var addTaskResult = await TaskRepository.AddTask(taskKey, Performer.Id, ResolutionText, DatePlan, ResolutionDescription, ParentId, getParticipants());
            if (addTaskResult.AttachmentId > 0)
            {
                await SignHelper.CheckAndSignTask(addTaskResult.Id);
            }
            // Id and the key parts are copied before the success check, so AddAttachments uses the
            // document key for a document parent and otherwise the new task Id.
            Id = addTaskResult.Id;
            Arso = ParentArso;
            KeyValue = ParentKeyValue;
            KidCopy = ParentKidCopy;
            // Attachments are uploaded only when the task was created with a positive Id.
            if (addTaskResult.Success && addTaskResult.Id > 0)
            {
                DateAdd = DateTime.Now;
                await AddAttachments();
            }
                
            return addTaskResult.Success;
        }

        public async Task<SignatureResult> SignAttachment(AttachmentViewModel attachment, IProgressDialog loading)
        {
            LogHelper.WriteToLog("SignAttachment", "Start", "");
            // BeforeSignAttachment returns a dictionary that describes the file to sign; a null
            // response skips straight to the local download check below.
            var res = await SignatureRepository.BeforeSignAttachment(attachment.Id);
            if (res != null)
            {
                LogHelper.WriteToLog("SignAttachment", "BeforeSignAttachment Result != NULL", "");
                string filename = res.ContainsKey("FILENAME") ? (string) res["FILENAME"] : null;
                // Signing is refused when there is no ID, or when no FILENAME came back and
                // NEEDSIGN is present and false; when NEEDSIGN is absent, an empty filename still
                // goes on.
                if ((string.IsNullOrEmpty(filename) && res.ContainsKey("NEEDSIGN") && !(bool) res["NEEDSIGN"])
                    || !res.ContainsKey("ID"))
                {
                    LogHelper.WriteToLog("SignAttachment", "Error", Resources.CantSignAttachment);
                    return new SignatureResult(Resources.CantSignAttachment);
                }

                // The server's values replace the attachment's temp name, Id and type before the
                // download, so LoadAttachment fetches the server's file.
                attachment.TempName = filename;
                attachment.Id = (long) res["ID"];
                attachment.FileExt = (string) res["FILETYPE"];
                if (res.ContainsKey("PDF"))
                {
                    attachment.HasPdf = (bool) res["PDF"];
                }

                await LoadAttachment(attachment);
            }

            // The download above normally sets LocalFilePath. This second load therefore runs only
            // when res was null and the file was never downloaded, or when the download returned
            // an empty path.
            if (string.IsNullOrEmpty(attachment.LocalFilePath))
            {
                await LoadAttachment(attachment);
            }
            LogHelper.WriteToLog("SignAttachment FileHelper.GetFileData", "Start", "");
            byte[] toSign = await FileHelper.GetFileData(attachment.LocalFilePath);
            LogHelper.WriteToLog("SignAttachment FileHelper.GetFileData", "End", "");
            // Signs the raw file bytes with the stored user and server ids; loading may be null,
            // as it is when called from AddAttachments.
            SignatureResult _sign = await SignatureManager.Sign(toSign, loading,
                     Settings.StorageUserId, Settings.ServerId);

                   
            if (!_sign.Success)
            {
                LogHelper.WriteToLog("SignAttachment Sign", "FAIL", "");
                return _sign;
            }

            // The response to the signature upload is converted to bool; false keeps the signature
            // but marks the result failed, with an upload error message.
            var res2 = await SignatureRepository.SignAttachment(attachment.Id, _sign.Signature, _sign.Info);
            var result = System.Convert.ToBoolean(res2);
            LogHelper.WriteToLog("SignAttachment Result", res2, "");
            if (!result)
            {
                _sign.Success = false;
                _sign.Error = Resources.UploadSignatureError;
            }
            LogHelper.WriteToLog("SignAttachment", "End", "");
            return _sign;
        }
        
        public async Task<string> LoadAttachment(AttachmentViewModel attachmentModel)
        {
            LogHelper.WriteToLog("LoadAttachment", "Start", "");
            // Downloads into the platform temp folder; GetFileUrl builds the URL from TempName.
            var tempFolderPath = await Xamarin.Forms.DependencyService.Get<Common.CoreStandard.Helpers.IFileSystemHelper>().GetTempFolderPath();
            LogHelper.WriteToLog("LoadAttachment Original", "Start", "");
            string filename = await FileDownloader.DownloadFile(tempFolderPath,
                        attachmentModel.TempName, attachmentModel.TempName.GetFileUrl());
            LogHelper.WriteToLog("LoadAttachment Original", "End", "");
            // The path is stored on the model so SignAttachment can read the file's bytes.
            attachmentModel.LocalFilePath = filename;
            LogHelper.WriteToLog("LoadAttachment", "End", "");
            return filename;
        }

        public async Task AddAttachments()
        {
            ISourceKey taskKey;
            // Uses Arso rather than ParentArso; AddTaskNewScheme copies ParentArso into Arso
            // before calling this.
            if (!string.IsNullOrEmpty(Arso))
                taskKey = new DocumentKey(Arso, KeyValue, KidCopy);
            else
                taskKey = new TaskKey(Id);
            foreach (AttachmentViewModel attachmentVM in Attachments)
            {
                var result = await AttachmentRepository.AddAttachment(taskKey, attachmentVM.FileName,
                        attachmentVM.TempName);
                if (result.Success)
                {
                    // A returned Id of zero or less keeps the attachment's existing Id.
                    if (result.Id > 0)
                    {
                        attachmentVM.Id = result.Id;
                    }

                    // Signing runs with no progress dialog, before the attachment is marked as the
                    // user's own and cached.
                    await SignAttachment(attachmentVM, null);
                    attachmentVM.IsMy = true;
                    _realm.Write(()=> {
                        // The cached task may not exist, and then only the TaskInfo flag below can
                        // change.
                        var task = _realm.Find<TaskDetails>((long)Id);
                        task?.Attachments.Add(attachmentVM.ToAttachment());
                        // HasOrig is set on every cached TaskInfo with this Id, but only when
                        // exactly one attachment is staged.
                        if (Attachments.Count == 1)
                        {
                            var taskInfoes = _realm.All<TaskInfo>().Where(t => t.Id == Id);
                            foreach (var taskInfo in taskInfoes)
                            {
                                taskInfo.HasOrig = 1;
                            }
                        }
                    });
                }
                else
                {
                    var message = string.IsNullOrEmpty(result.ErrorMessage) ?
                        Resources.ErrorWhileAddingAttachment :
                        result.ErrorMessage;
                    ApplicationBase.Current.ShowToast(message);
                    // HasAttachments is recomputed from the staged list, which is not changed
                    // here, so it is true whenever any attachment is staged.
                    HasAttachments = Attachments.Count > 0;
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; when binding fails, Case is cleared and a toast
        /// is shown.
        /// </summary>
        public async void BindToCase()
        {
            if (Case != null && Case.Id > 0)
            {
                var binded = await bindTask(Case.Id, Id, true);
                if (!binded)
                {
                    Case = null;
                    ApplicationBase.Current.ShowToast(Resources.CouldNotBindTaskToCase);
                }
            }
        }

        private async Task<bool> bindTask(int caseId, int taskId, bool bind)
        {
            bool success = false;
            var res = await CaseRepository.BindTask(caseId, taskId, bind);
            if (res != null && res.ContainsKey("SUCCESS"))
            {
                // A null response or a missing SUCCESS entry gives false.
                success = System.Convert.ToBoolean(res["SUCCESS"]);
            }
            return success;
        }

        public async Task<bool> SaveResolution()
        {
            // Works on a copy of Performers, so removing matched performers leaves the bound list
            // untouched.
            var performers = new List<ResolutionPerformerViewModel>();
            performers.AddRange(Performers);
            var current = true;
            foreach (var resolution in Resolutions)
            {
                var performer = GetPerformerById(performers, resolution.PerformerId);
                if (performer != null)
                {
                    if(performer.IsResponsible)
                    {
                        ResponsibleResolutionId = resolution.Id;
                    }
                    // Dates are compared as dd.MM.yyyy strings against the stored DatePlan text,
                    // so only a change of day or text triggers an edit. Because the await runs
                    // before && current, every edit still runs after an earlier one fails.
                    if (DatePlan.ToString("dd.MM.yyyy") != resolution.DatePlan
                        || ResolutionText != resolution.Descript)
                        current = await EditResolution(resolution.Id, DatePlan, resolution.PerformerId, ResolutionText) && current;
                    performers.Remove(performer);
                }
            }
            // Example: performers A, B and C, with resolutions for A and B. A's text changed, so A
            // is edited; B is skipped; AddTask creates a task only for C.
            if (performers.Count > 0)
            {
                current = await AddTask(performers) && current;
            }

            return current;
        }
        
        private async Task<bool> EditResolution(int id, DateTime planDate, string performerId, string resolutionText)
        {
            // The resolution text is passed in both text positions of EditTask, and the response
            // is converted to bool.
            var editResolution = await TaskRepository.EditTask(id, performerId, resolutionText, planDate, resolutionText);
            var result = System.Convert.ToBoolean(editResolution);
            return result;
        }

        public ResolutionPerformerViewModel GetPerformerById(IEnumerable<ResolutionPerformerViewModel> performers, string id)
        {
            foreach (var performer in performers)
            {
                // Returns the first performer whose Id equals id under ordinal string comparison,
                // or null when none matches.
                if (performer.Id == id)
                    return performer;
            }
            return null;
        }
        private List<Participant> getParticipants()
        {
            // Co-executors come first, then observers, each tagged with its role string.
            var participants = new List<Participant>();
            foreach (var user in CoExecutors)
            {
                participants.Add(new Participant(user.Id, user.Name, "COEXECUTOR"));
            }
            foreach (var user in Observers)
            {
                participants.Add(new Participant(user.Id, user.Name, "OBSERVER"));
            }
            return participants;
        }
        public DocumentViewModel ToDocumentViewModel()
        {
            // Builds the document view model from a TaskInfo snapshot of this task.
            var taskInfo = ToTaskInfo();
            var document = new DocumentViewModel(taskInfo);
            return document;
        }
    }
}
