// Stands in for the product's back-end: SmartManager's cases and the user folders they are filed in (data.sm-cases.json: smCaseFolders,
// each OWNER's own; smCases: USERIDADD the author, MEMBERS the participants' user ids, FOLDERS the folder each user filed the case in).
// A case's comments, attachments and tasks are the tasks area's (smComments/smAttachments KEY "CASE:id", smTasks CASEID).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    static class SmartManagerCases
    {
        static List<JsonObject> Cases(Call c) => c.Store.Section<List<JsonObject>>("smCases");
        static List<JsonObject> Folders(Call c) => c.Store.Section<List<JsonObject>>("smCaseFolders");
        static List<JsonObject> Of(Call c, string section, int id) => c.Store.Section<List<JsonObject>>(section)
            .Where(x => S(x, "KEY") == "CASE:" + id || section == "smTasks" && I(x, "CASEID") == id).ToList();

        static string S(JsonNode n, string key) => n?[key] is JsonValue v ? v.ToString() : null;
        static int I(JsonNode n, string key) => int.TryParse(S(n, key), out var i) ? i : 0;
        static string Name(Call c, string id) => c.Store.Users.FirstOrDefault(u => u.Id == id)?.Name;
        static string Me(Call c) => c.User.Id;
        static object Result(string error) => new { SUCCESS = error == null, ERRORMESSAGE = error };
        static JsonArray Members(JsonObject k) => k["MEMBERS"] as JsonArray ?? (JsonArray)(k["MEMBERS"] = new JsonArray());
        static JsonObject Filed(JsonObject k) => k["FOLDERS"] as JsonObject ?? (JsonObject)(k["FOLDERS"] = new JsonObject());

        static bool Sees(Call c, JsonObject k) => k != null && (S(k, "USERIDADD") == Me(c) || Members(k).Any(m => m?.ToString() == Me(c)));
        static JsonObject Case(Call c) => Cases(c).FirstOrDefault(k => I(k, "ID") == c.Get<int>("id") && Sees(c, k));
        static JsonObject Folder(Call c, int id) => Folders(c).FirstOrDefault(f => I(f, "FOLDERID") == id && S(f, "OWNER") == Me(c));

        /// <summary>The case as the signed-in user sees it: with the author's name and the user's own folder.</summary>
        static JsonObject Row(Call c, JsonObject k)
        {
            var r = new JsonObject(k.Where(p => p.Key is not ("MEMBERS" or "FOLDERS")).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
            r["FIOADD"] = Name(c, S(k, "USERIDADD"));
            r["FOLDERID"] = I(Filed(k), Me(c));
            r["HASORIG"] = Of(c, "smAttachments", I(k, "ID")).Count > 0 ? 1 : 0;
            r["HASCOMM"] = Of(c, "smComments", I(k, "ID")).Count > 0 ? 1 : 0;
            return r;
        }

        [Method("SM.GETCASES")]
        static object GetCases(Call c) => Cases(c).Where(k => Sees(c, k)).OrderByDescending(k => S(k, "DATEADD")).Select(k => Row(c, k)).ToList();

        [Method("SM.CASE.GETINFO")]
        static object GetInfo(Call c)
        {
            var k = Case(c);
            if (k == null)
                return null;
            var id = I(k, "ID");
            var r = Row(c, k);
            r["FOLDERNAME"] = S(Folder(c, I(r, "FOLDERID")), "NAME") ?? "";
            r["PARTICIPANTS"] = new JsonArray(Members(k).Select(m => (JsonNode)new JsonObject { ["ID"] = m.ToString(), ["NAME"] = Name(c, m.ToString()) }).ToArray());
            r["COMMENTS"] = new JsonArray(Of(c, "smComments", id).Select(m => (JsonNode)new JsonObject
            {
                ["USER"] = Name(c, S(m, "USERID")), ["USERID"] = S(m, "USERID"), ["DATE"] = S(m, "DATE"), ["TEXT"] = S(m, "TEXT"), ["ISAGREE"] = "",
            }).ToArray());
            r["ORIGINALS"] = new JsonArray(Of(c, "smAttachments", id).Select(a => (JsonNode)new JsonObject
            {
                ["ID"] = I(a, "ID"), ["NDOR"] = I(a, "NDOR"), ["FILENAME"] = S(a, "FILENAME"), ["USER"] = Name(c, S(a, "USERID")), ["DATE"] = S(a, "DATE"),
                ["ISMY"] = S(a, "USERID") == Me(c), ["FILEEXT"] = System.IO.Path.GetExtension(S(a, "FILENAME")).TrimStart('.'),
            }).ToArray());
            r["TASKS"] = new JsonArray(Of(c, "smTasks", id).Select(t => (JsonNode)new JsonObject
            {
                ["ID"] = I(t, "ID"), ["NAME"] = S(t, "NAME"), ["DESCRIPT"] = S(t, "DESCRIPT"), ["DATEPLAN"] = S(t, "DATEPLAN"), ["DATEADD"] = S(t, "DATEADD"),
                ["STATUS"] = S(t, "STATUS"), ["ADDEDID"] = S(t, "ADDEDID"), ["ADDEDFIO"] = Name(c, S(t, "ADDEDID")), ["PERFORMERID"] = S(t, "PERFORMERID"),
                ["PERFORMER"] = Name(c, S(t, "PERFORMERID")), ["CASEID"] = id, ["ISREAD"] = 1,
            }).ToArray());
            return r;
        }

        /// <summary>A new case of the signed-in user (attributes: NAME required, PURPOSE, DATEFROM, DATETO, COMM, FOLDERID one of their folders).</summary>
        [Method("SM.CASE.ADD")]
        static object Add(Call c)
        {
            var a = c.Params?["attributes"];
            if (string.IsNullOrWhiteSpace(S(a, "NAME")))
                return new { SUCCESS = false, ERRORMESSAGE = "The case has no title.", ID = 0 };
            var k = new JsonObject
            {
                ["ID"] = Cases(c).Select(x => I(x, "ID")).DefaultIfEmpty(0).Max() + 1, ["NAME"] = S(a, "NAME"), ["PURPOSE"] = S(a, "PURPOSE") ?? "",
                ["DATEFROM"] = S(a, "DATEFROM"), ["DATETO"] = S(a, "DATETO"), ["STATUS"] = "", ["COMM"] = S(a, "COMM") ?? "", ["USERIDADD"] = Me(c),
                ["DATEADD"] = DateTime.Now.ToString("s"), ["MEMBERS"] = new JsonArray(), ["FOLDERS"] = new JsonObject(),
            };
            if (Folder(c, I(a, "FOLDERID")) != null)
                Filed(k)[Me(c)] = I(a, "FOLDERID");
            Cases(c).Add(k);
            return new { SUCCESS = true, ID = (long)I(k, "ID") };
        }

        /// <summary>Its author changes the case's title (required), purpose, dates and note.</summary>
        [Method("SM.CASE.UPDATE")]
        static object Update(Call c)
        {
            var k = Case(c);
            if (S(k, "USERIDADD") != Me(c) || string.IsNullOrWhiteSpace(c.Str("name")))
                return Result(k == null ? "There is no such case." : "Only the author can change the case, and it needs a title.");
            foreach (var key in new[] { "name", "purpose", "dateFrom", "dateTo", "comm" })
                k[key.ToUpperInvariant()] = c.Str(key) ?? "";
            return Result(null);
        }

        /// <summary>Its author puts the case in work (code "") or marks it done ("+").</summary>
        [Method("SM.CASE.CHANGESTATUS")]
        static object ChangeStatus(Call c)
        {
            var k = Case(c);
            if (S(k, "USERIDADD") != Me(c) || c.Str("code") is not ("" or "+"))
                return Result(k == null ? "There is no such case." : "Only the author can set the case in work or done.");
            k["STATUS"] = c.Str("code");
            return Result(null);
        }

        /// <summary>Files the case in one of the user's own folders (0: in none).</summary>
        [Method("SM.CASE.ADDTOFOLDER")]
        static object AddToFolder(Call c)
        {
            var k = Case(c);
            var folder = c.Get<int>("folderID");
            if (k == null || folder != 0 && Folder(c, folder) == null)
                return Result("There is no such case or folder.");
            Filed(k)[Me(c)] = folder;
            return Result(null);
        }

        /// <summary>Its author adds and removes participants (rows {ID, TYPE "USER"}).</summary>
        [Method("SM.CASE.CHANGEMEMBERS")]
        static object ChangeMembers(Call c)
        {
            var k = Case(c);
            var add = (c.Params?["addRows"] as JsonArray ?? []).Select(r => S(r, "ID")).ToList();
            var delete = (c.Params?["deleteRows"] as JsonArray ?? []).Select(r => S(r, "ID")).ToList();
            if (S(k, "USERIDADD") != Me(c) || add.Any(id => Name(c, id) == null))
                return Result(k == null ? "There is no such case." : "Only the author can change the participants, who must be users.");
            var members = Members(k).Select(m => m.ToString()).Except(delete).Union(add);
            k["MEMBERS"] = new JsonArray(members.Select(id => (JsonNode)id).ToArray());
            return Result(null);
        }

        [Method("SM.CASE.GETUSERFOLDERS")]
        static object GetFolders(Call c) => Folders(c).Where(f => S(f, "OWNER") == Me(c)).Select(f => new { FOLDERID = I(f, "FOLDERID"), NAME = S(f, "NAME") }).ToList();

        /// <summary>A new folder of the user's ({name}; the analytics code sends {folderName}).</summary>
        [Method("SM.CASE.ADDFOLDER")]
        static object AddFolder(Call c)
        {
            var name = c.Str("name") ?? c.Str("folderName");
            if (string.IsNullOrWhiteSpace(name))
                return null;
            var f = new JsonObject { ["FOLDERID"] = Folders(c).Select(x => I(x, "FOLDERID")).DefaultIfEmpty(0).Max() + 1, ["NAME"] = name.Trim(), ["OWNER"] = Me(c) };
            Folders(c).Add(f);
            return new { FOLDERID = I(f, "FOLDERID"), NAME = S(f, "NAME") };
        }

        /// <summary>Deletes one of the user's folders; the cases filed in it are then in none.</summary>
        [Method("SM.CASE.DELETEFOLDER")]
        static object DeleteFolder(Call c)
        {
            var f = Folder(c, c.Get<int>("folderID"));
            if (f == null)
                return Result("There is no such folder.");
            Folders(c).Remove(f);
            foreach (var k in Cases(c).Where(k => I(Filed(k), Me(c)) == I(f, "FOLDERID")))
                Filed(k)[Me(c)] = 0;
            return Result(null);
        }
    }
}
