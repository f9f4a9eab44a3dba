/*
 * Fetches task folders, using DESKTOP.GETTASKSFOLDERS for servers below 2019 or with no known
 * version, and SM.GETFOLDERS otherwise. The filter overload reduces a DocumentFilter to the
 * arguments of the general overload.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using SmartManager.Model;
using SmartManager.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartManager.Repository
{
    public class FolderRepository
    {
        public static Task<List<Folder>> GetFolders(DocumentFilter filter)
        {
            // Status is always the fixed active code and inControl is always 0, whatever the
            // filter's Status and InControl say. Only the dates carry over, plus HelperExec when
            // the filter is Active.
            return GetFolders(",*,?", 0, filter.DateFrom, filter.DateTo, filter.Status == DocumentFilter.StatusItem.Active && filter.HelperExec);
        }

        public static Task<List<Folder>> GetFolders(string status, int inControl, DateTime dateFrom, DateTime dateTo, bool helperExec)
        {
            Dictionary<string, object> param = new Dictionary<string, object> {
                { "STATUS", status},
                { "INCONTROL", inControl},
                { "HELPEREXEC", helperExec }
            };

            // A date equal to MinValue means no bound and is omitted from the request.
            if (dateFrom != DateTime.MinValue)
            {
                param.Add("DATEFROM", dateFrom);
            }

            if (dateTo != DateTime.MinValue)
            {
                param.Add("DATETO", dateTo);
            }

            string url = string.IsNullOrEmpty(Settings.Properties.ItVersion)
                || VersionHelper.StringToCompactedVersion(Settings.Properties.ItVersion) < VersionHelper.StringToCompactedVersion("2019") ? "DESKTOP.GETTASKSFOLDERS" : "SM.GETFOLDERS";

            return WebServiceHelper.Execute<List<Folder>>(url, param);
        }
    }
}
