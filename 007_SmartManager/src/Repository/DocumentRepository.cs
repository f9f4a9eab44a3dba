/*
 * Builds requests for task and document calls and routes each one to an older DOCMANAGER or
 * DESKTOP method or to a newer SM method. The choice compares Settings.Properties.ItVersion with
 * fixed thresholds of 2019, 2019.06 and 2019.11, and a missing version always counts as older.
 * Filters are flattened into upper-case parameter maps, and CompleteTask turns the replies of both
 * protocols into one TaskCompleteResult.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using SmartManager.Interfaces;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Tools;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    public class DocumentRepository
    {
        public static Task<List<Dictionary<string, object>>> GetDocuments(DocumentFilter filter, CancellationToken ct)
        {
            // STATUS is set to one of two fixed code strings depending on the Active flag. FOLDER
            // is blanked for the FromMe and Favorites views, and HELPEREXEC is true only when both
            // Active and HelperExec are set.
            Dictionary<string, object> param = new Dictionary<string, object> {
                { "STATUS", filter.Status == DocumentFilter.StatusItem.Active ? ",*,?" : "+,-" },
                { "INCONTROL", (int)filter.InControl},
                { "FOLDER", (filter.InControl == DocumentFilter.ControlItem.FromMe || filter.InControl == DocumentFilter.ControlItem.Favorites) ? string.Empty : filter.Folder },
                { "HELPEREXEC", filter.Status == DocumentFilter.StatusItem.Active && filter.HelperExec }
            };

            // Count and the dates are optional. A zero or negative Count, and any date equal to
            // DateTime.MinValue, is left out of the request entirely.
            if (filter.Count > 0)
            {
                param.Add("COUNT", filter.Count);
            }

            if (filter.DateFrom != DateTime.MinValue)
            {
                param.Add("DATEFROM", filter.DateFrom);
            }

            if (filter.DateTo != DateTime.MinValue)
            {
                param.Add("DATETO", filter.DateTo);
            }

            // Versions below 2019, or an empty version, use DOCMANAGER.GETTASKS, and all others
            // use SM.GETTASKS.
            string executionUrl = string.IsNullOrEmpty(Settings.Properties.ItVersion)
                || VersionHelper.StringToCompactedVersion(Settings.Properties.ItVersion) < VersionHelper.StringToCompactedVersion("2019") ? "DOCMANAGER.GETTASKS" : "SM.GETTASKS";

            return WebServiceHelper.Execute<List<Dictionary<string, object>>>(executionUrl, param, new ExecuteParameters { CancellationToken = ct });
        }

        public static async Task<List<Dictionary<string, object>>> GetTasksRange(IList<int> idList, CancellationToken ct)
        {
            // Below 2019.11, or with no version, an empty list is returned without any request.
            // Callers cannot tell this apart from a search with no matching tasks.
            if (string.IsNullOrEmpty(Settings.Properties.ItVersion) 
                || VersionHelper.StringToCompactedVersion(Settings.Properties.ItVersion) < VersionHelper.StringToCompactedVersion("2019.11"))
            {
                return new List<Dictionary<string, object>>();
            }
            
            var result = await WebServiceHelper.Execute<List<Dictionary<string, object>>>("SM.GETTASKSBYID", new { idList = idList }, new ExecuteParameters { CancellationToken = ct });
            return result;
        }

        public static Task<Dictionary<string, object>> GetDocumentDetails(int id)
        {
            // Below 2019.06, or with no version known, the task info comes from
            // DOCMANAGER.GETTASKINFO; otherwise it comes from SM.TASK.GETINFO.
            string url = string.IsNullOrEmpty(Settings.Properties.ItVersion) 
                || VersionHelper.StringToCompactedVersion(Settings.Properties.ItVersion) < VersionHelper.StringToCompactedVersion("2019.06") ? "DOCMANAGER.GETTASKINFO" : "SM.TASK.GETINFO";
            return WebServiceHelper.Execute<Dictionary<string, object>>(url, new { id = id });
        }

        /// <summary>
        /// This overload identifies a document by its three key parts and always uses the
        /// DOCMANAGER method, whatever the server version.
        /// </summary>
        public static Task<Dictionary<string, object>> GetDocumentDetails(string arso, string keyValue, string kidCopy)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("DOCMANAGER.GETDOCINFO", new { ARSO = arso, KEYVALUE = keyValue, KIDCOPY = kidCopy });
        }

        public static Task<DocumentMoveResult> MoveDocument(string arso, string keyValue, string kidCopy, int moveMode, string comment, bool htmlResult, DocumentDialogParams dialogParams, int taskId)
        {
            // DIALOG stays null unless dialog parameters are given. In that case the dialog type
            // and its result are sent as a nested map.
            object dialog = null;
            if (dialogParams != null)
            {
                dialog = new Dictionary<string, object> {
                    { "DIALOG", dialogParams.DialogType },
                    { "RESULT", dialogParams.Result }
                };
            }

            // htmlResult only chooses whether COMMENTTYPE is HTML or TEXT; the comment text itself
            // is sent unchanged.
            return WebServiceHelper.Execute<DocumentMoveResult>("WFA_MOVE", new { ARSO = arso, KEYVALUE = keyValue, KIDCOPY = kidCopy, MOVEMODE = moveMode, COMMENT = comment, COMMENTTYPE = htmlResult ? "HTML" : "TEXT", DIALOG = dialog, taskID = taskId });
        }

        public static async Task<TaskCompleteResult> CompleteTask(int id, string status, string comment = "", string submissions = null)
        {
            var result = new TaskCompleteResult();
            if (string.IsNullOrEmpty(Settings.Properties.ItVersion) 
                || VersionHelper.StringToCompactedVersion(Settings.Properties.ItVersion) < VersionHelper.StringToCompactedVersion("2019.06"))
            {
                var data = await WebServiceHelper.Execute("DESKTOP.TASK.COMPLETE", new { taskID = id, status = status, comment = comment });
                // The legacy reply is a boolean string. An empty reply means failure, "true" means
                // success, and any non-boolean text makes Convert.ToBoolean throw.
                result.Success = !string.IsNullOrEmpty(data) && System.Convert.ToBoolean(data);
            }
            else
            {
                // When no submissions are given, a quoted empty JSON object string is sent
                // instead, so the submissions field is never null or empty.
                string formData = string.IsNullOrEmpty(submissions) ? "\"{}\"" : submissions;
                result = await WebServiceHelper.Execute<TaskCompleteResult>("SM.TASK.COMPLETE", new { taskID = id, status, comment, submissions = formData });
            }

            return result;
        }

        public static Task<List<Dictionary<string, object>>> SearchDocuments(string searchText)
        {
            return WebServiceHelper.Execute<List<Dictionary<string, object>>>("DESKTOP.GETSEARCHDOCUMENTS", new { searchText = searchText });
        }
    }
}
