/*
 * Wraps named web-service calls for analytics and case folders. Each static method builds an
 * anonymous or dictionary argument, passes it with a procedure name to WebServiceHelper.Execute,
 * and returns the typed reply. Callers hold folder codes as strings, and the methods convert them
 * to integers just before the call. Methods that accept a CancellationToken pass it through
 * ExecuteParameters; the others cannot be cancelled. No state is kept between calls.
 */
using Common.CoreStandard;
using SmartManager.Model;
using SmartManager.Model.Analytic;
using SmartManager.Model.Result;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    public class AnalyticsRepository
    {
        public static async Task<List<Analytics>> GetAnalytics()
        {
            // A default token can never be cancelled, so this overload always waits for the call
            // to finish.
            return await GetAnalytics(new CancellationToken());
        }

        public static async Task<List<Analytics>> GetAnalytics(CancellationToken ct)
        {
            var analytics = new List<Analytics>();
            // No arguments are sent, and the reply wraps the analytics list inside a folder
            // object.
            var f = await WebServiceHelper.Execute<FolderAnalytic>("MOB_ANALYTICS.GET_ANALYTICS", null, new ExecuteParameters { CancellationToken = ct });
            if (f != null)
            {
                // Each reply item is copied into the app model, with the server's FolderId stored
                // as FolderCode. A null reply yields an empty list rather than null.
                foreach (var item in f.Analytics)
                {
                    analytics.Add(new Analytics
                    {
                        Id = item.Id,
                        Name = item.Name,
                        FolderCode = item.FolderId,
                        FilterDialog = item.FilterDialog
                    });
                }
            }
            return analytics;
        }

        public static Task<AnalyticsDetails> GetDetails(string id, Dictionary<string, Object> filterParameters, CancellationToken ct)
        {
            return WebServiceHelper.Execute<AnalyticsDetails>("MOB_ANALYTICS.GET_ANALYTIC", new { id, filterParameters }, new ExecuteParameters { CancellationToken = ct });
        }

        public static Task<Dictionary<string, Object>> AddAnalytics(string name, DateTime dateFrom, DateTime dateTo, string folderCode)
        {
            // Keys are sent in upper case. FOLDERID is added only when a folder code is given, so
            // an empty or null code sends the entry with no folder.
            var parameters = new Dictionary<string, Object>
            {
                {"NAME", name},
                {"DATEFROM", dateFrom},
                {"DATETO", dateTo}
            };
            if (!string.IsNullOrEmpty(folderCode))
            {
                // A non-numeric code such as "abc" makes Convert.ToInt32 throw FormatException
                // before any request is made; "12" becomes 12.
                parameters.Add("FOLDERID", Convert.ToInt32(folderCode));
            }
            return WebServiceHelper.Execute<Dictionary<string, Object>>("SM.CASE.ADD", new { parameters });
        }

        public static Task<Dictionary<string, Object>> UpdateCase(int id, string name, string purpose, DateTime dateFrom, DateTime dateTo, string comm, CancellationToken ct)
        {
            return WebServiceHelper.Execute<Dictionary<string, Object>>("SM.CASE.UPDATE", new { id, name, purpose, dateFrom, dateTo, comm }, new ExecuteParameters { CancellationToken = ct });
        }

        public static Task<List<AnalyticsFolder>> GetFolders(CancellationToken ct)
        {
            return WebServiceHelper.Execute<List<AnalyticsFolder>>("SM.CASE.GETUSERFOLDERS", null, new ExecuteParameters { CancellationToken = ct });
        }

        public static async Task<CaseFolder> AddFolder(string folderName)
        {
            CaseFolder folder = await WebServiceHelper.Execute<CaseFolder>("SM.CASE.ADDFOLDER", new { folderName });
            if (folder != null)
            {
                // The requested name is written onto the returned folder, replacing whatever name
                // the reply carried. A null reply is passed back as null.
                folder.Name = folderName;
            }
            return folder;
        }

        public static async Task<DeleteCaseFolderResult> DeleteFolder(string folderCode)
        {
            // Convert.ToInt32 turns a null code into 0 and throws on text that is not an integer.
            var folderId = Convert.ToInt32(folderCode);
            var result = await WebServiceHelper.Execute<DeleteCaseFolderResult>("SM.CASE.DELETEFOLDER", new { folderId });
            return result;
        }

        public static async Task<AddCaseToFolderResult> AddToFolder(int id, string folderCode)
        {
            var folderId = Convert.ToInt32(folderCode);
            var result = await WebServiceHelper.Execute<AddCaseToFolderResult>("SM.CASE.ADDTOFOLDER", new { id, folderId });
            return result;
        }
    }
}
