/*
 * Wraps the case-related server calls in static methods. Each one packs its arguments into a
 * request object and returns the task from WebServiceHelper.Execute under a fixed method name such
 * as SM.CASE.ADD. No state is kept between calls: the class only shapes requests and, in a few
 * methods, awaits or adjusts the reply. Folder codes arrive as strings and are converted to
 * integer IDs before sending, so a non-numeric code raises FormatException before any request goes
 * out. Only some methods accept a CancellationToken, and the rest cannot be cancelled by the
 * caller.
 */
using Common.CoreStandard;
using Common.CoreStandard.Model;
using SmartManager.Interfaces;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Model.TaskKey;
using SmartManager.Tools;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    public class CaseRepository
    {
        public static Task<List<Case>> GetCases()
        {
            return WebServiceHelper.Execute<List<Case>>("SM.GETCASES", new { pickupcomment = string.Empty });
        }

        /// <summary>
        /// Sends the same request as the parameterless overload but passes ct through
        /// ExecuteParameters so the caller can cancel it.
        /// </summary>
        public static Task<List<Case>> GetCases(CancellationToken ct)
        {
            return WebServiceHelper.Execute<List<Case>>("SM.GETCASES", new { pickupcomment = string.Empty }, new ExecuteParameters { CancellationToken = ct });
        }

        public static Task<CaseDetails> GetCaseDetails(int caseId, CancellationToken ct)
        {
            return WebServiceHelper.Execute<CaseDetails>("SM.CASE.GETINFO", new { id = caseId }, new ExecuteParameters { CancellationToken = ct });
        }

        /// <summary>
        /// Builds an upper-case attribute map sent under attributes, whereas UpdateCase sends
        /// camel-case fields directly. This call takes no cancellation token.
        /// </summary>
        public static Task<Dictionary<string, object>> AddCase(string name, string purpose, DateTime dateFrom, DateTime dateTo, string comm, string folderCode)
        {
            var param = new Dictionary<string, object>() {
                {"NAME", name},
                {"PURPOSE", purpose},
                {"DATEFROM", dateFrom},
                {"DATETO", dateTo},
                {"COMM", comm}
            }; 

            // FOLDERID is added only when a folder code is given, so a null or empty code creates
            // the case with no folder. A code of "12", for example, is sent as the integer 12.
            if (!string.IsNullOrEmpty(folderCode))
                param.Add("FOLDERID", Convert.ToInt32(folderCode));

            return WebServiceHelper.Execute<Dictionary<string, object>>("SM.CASE.ADD", new { attributes = param });
        }

        public static Task<Dictionary<string, object>> UpdateCase(int id, string name, string purpose, DateTime dateFrom, DateTime dateTo, string comm, CancellationToken ct)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("SM.CASE.UPDATE", new {
                id = id,
                name = name,
                purpose = purpose,
                dateFrom = dateFrom,
                dateTo = dateTo,
                comm = comm
            }, new ExecuteParameters { CancellationToken = ct });
        }

        /// <summary>
        /// One server method receives both IDs together with the bind flag, which is passed through
        /// unchanged.
        /// </summary>
        public static Task<Dictionary<string, object>> BindTask(int caseId, int taskId, bool bind)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>("SM.CASE.BINDTASK", new {
                caseId = caseId,
                taskId = taskId,
                bind = bind
            });
        }

        public static Task<List<CaseFolder>> GetFolders(CancellationToken ct)
        {
            // The call needs no parameters, so null is passed as the request body.
            return WebServiceHelper.Execute<List<CaseFolder>>("SM.CASE.GETUSERFOLDERS", null, new ExecuteParameters { CancellationToken = ct });
        }

        public async static Task<CaseFolder> AddFolder(string folderName)
        {
            var result = await WebServiceHelper.Execute<CaseFolder>("SM.CASE.ADDFOLDER", new { name = folderName });
            // The returned folder's Name is overwritten with the name that was requested, and a
            // null result is returned as is.
            if (result != null) result.Name = folderName;
            return result;
        }

        public async static Task<DeleteCaseFolderResult> DeleteFolder(string folderCode)
        {
            // Convert.ToInt32 turns the string code into the numeric folderID. A null code gives
            // 0, and a non-numeric code throws.
            int id = Convert.ToInt32(folderCode);
            var result = await WebServiceHelper.Execute<DeleteCaseFolderResult>("SM.CASE.DELETEFOLDER", new { folderID = id });
            return result;
        }

        public async static Task<ChangeCaseStatusResult> ChangeStatus(int id, string status)
        {
            var result = await WebServiceHelper.Execute<ChangeCaseStatusResult>("SM.CASE.CHANGESTATUS", new { id = id, code = status });
            return result;
        }

        public async static Task<AddCaseToFolderResult> AddToFolder(int id, string folderCode)
        {
            int folderId = Convert.ToInt32(folderCode);
            var result = await WebServiceHelper.Execute<AddCaseToFolderResult>("SM.CASE.ADDTOFOLDER", new { id = id, folderID = folderId });
            return result;
        }

        public async static Task<ChangeCaseMembersResult> ChangeMembers(int id, List<User> added, List<User> deleted)
        {
            // Each added user becomes a row holding its ID and TYPE USER. A null or empty list
            // leaves addRows empty rather than null, so the request always carries both arrays.
            List<Dictionary<string, object>> addRows = new List<Dictionary<string, object>>();
            if (added != null && added.Count > 0)
            {
                foreach (User s in added)
                {
                    addRows.Add(new Dictionary<string, object> {
                        { "ID", s.Id },
                        { "TYPE", "USER" }
                    });
                }
            }

            List<Dictionary<string, object>> deleteRows = new List<Dictionary<string, object>>();
            if (deleted != null && deleted.Count > 0)
            {
                foreach (User s in deleted)
                {
                    deleteRows.Add(new Dictionary<string, object> {
                        { "ID", s.Id },
                        { "TYPE", "USER" }
                    });
                }
            }

            // Additions and removals are sent together in a single call.
            var result = await WebServiceHelper.Execute<ChangeCaseMembersResult>("SM.CASE.CHANGEMEMBERS", new { id = id, addRows = addRows, deleteRows = deleteRows });
            return result;
        }
    }
}
