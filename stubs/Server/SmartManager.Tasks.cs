// Stands in for the product's back-end: SmartManager's tasks and documents, in the current SM.* forms and the older DESKTOP.* /
// DOCMANAGER.* ones (the app picks them by smProperties' ITVERSION, the server version SM.GETPROPERTIES gives; SM_ITVERSION in the
// environment overrides it). Sections of data.sm-tasks.json: smProperties, smUsers (per user id: ASSISTANT, MANAGER, SIGNTASKS: tasks
// they give need their signature), smFolders, smTasks, smDocuments (ROUTE: the approvers in turn; CONFIRM: a yes/no question before
// approval), smComments and smAttachments (KEY "TASK:id", "DOCUMENT:arso/keyvalue/kidcopy" or "CASE:id"; STORED: a name in files/),
// smAttachmentTypes, smForms (form.io definitions: COMPONENTS, SUBMISSION, EVENTS) and smTables (rows for autocomplete).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    static class SmartManagerTasks
    {
        static readonly string[] Internal = { "PINNED", "READ", "FOLDER", "PARENTID", "SUBMISSION", "EXTERNALPARAMS", "RESSIGNED", "SIGNEDBY", "SIGNEDAT" };

        static List<JsonObject> Tasks(Call c) => c.Store.Section<List<JsonObject>>("smTasks");
        static List<JsonObject> Docs(Call c) => c.Store.Section<List<JsonObject>>("smDocuments");
        static List<JsonObject> Comments(Call c) => c.Store.Section<List<JsonObject>>("smComments");
        static List<JsonObject> Atts(Call c) => c.Store.Section<List<JsonObject>>("smAttachments");

        static string S(JsonNode n, string key) => n?[key] is JsonValue v ? v.ToString() : null;
        static int I(JsonNode n, string key) => int.TryParse(S(n, key), out var i) ? i : 0;
        static bool B(JsonNode n, string key) => S(n, key) is string s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));
        static DateTime? D(string text) => DateTime.TryParse(text, out var d) ? d : null;
        static string Now => DateTime.Now.ToString("s");
        static string Me(Call c) => c.User.Id;
        static User U(Call c, string id) => c.Store.Users.FirstOrDefault(u => u.Id == id);
        static JsonObject Extra(Call c, string id) => c.Store.Section<Dictionary<string, JsonObject>>("smUsers").GetValueOrDefault(id ?? "");
        static JsonArray List(JsonObject o, string key) => o[key] as JsonArray ?? (JsonArray)(o[key] = new JsonArray());
        static bool Has(JsonObject o, string key, string id) => (o[key] as JsonArray)?.Any(n => n?.ToString() == id) == true;
        static void Mark(JsonObject o, string key, string id, bool on)
        {
            var list = List(o, key);
            foreach (var n in list.Where(n => n?.ToString() == id).ToList())
                list.Remove(n);
            if (on)
                list.Add(id);
        }
        static int NewId(IEnumerable<JsonNode> rows) => rows.Select(r => I(r, "ID")).DefaultIfEmpty(0).Max() + 1;
        static object Result(string error) => new { SUCCESS = error == null, ERRORMESSAGE = error };

        static JsonObject Task(Call c, int id) => Tasks(c).FirstOrDefault(t => I(t, "ID") == id);
        static IEnumerable<JsonObject> Parts(JsonObject t, string role = null) =>
            (t["PARTICIPANTS"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Where(p => role == null || S(p, "ROLE") == role);
        static bool Performs(JsonObject t, string id) => S(t, "PERFORMERID") == id || Parts(t, "COEXECUTOR").Any(p => S(p, "USERID") == id);
        static bool Sees(Call c, JsonObject t) => t != null && (Performs(t, Me(c)) || S(t, "ADDEDID") == Me(c) || Parts(t).Any(p => S(p, "USERID") == Me(c))
            || S(Extra(c, S(t, "PERFORMERID")), "MANAGER") == Me(c));

        static string DocKey(JsonNode n) => $"DOCUMENT:{S(n, "ARSO")}/{S(n, "KEYVALUE")}/{S(n, "KIDCOPY")}";
        static JsonObject Doc(Call c, JsonNode key) => string.IsNullOrEmpty(S(key, "ARSO")) ? null : Docs(c).FirstOrDefault(d => DocKey(d) == DocKey(key));
        static string OwnKey(JsonObject t) => string.IsNullOrEmpty(S(t, "ARSO")) ? "TASK:" + S(t, "ID") : DocKey(t);
        static string KeyOf(JsonNode o) => S(o, "TYPE") == "DOCUMENT" ? DocKey(o) : S(o, "TYPE") + ":" + S(o, "ID");

        /// <summary>Whether the user may act on the object a key names: a task they see, a stored document or case (the cases area's smCases).</summary>
        static bool Exists(Call c, string key) => key.StartsWith("TASK:") ? Sees(c, Task(c, int.TryParse(key[5..], out var id) ? id : 0))
            : key.StartsWith("DOCUMENT:") ? Docs(c).Any(d => DocKey(d) == key) : c.Store.Section<List<JsonObject>>("smCases").Any(x => "CASE:" + S(x, "ID") == key);

        /// <summary>A task as a list row (TaskInfo) for the signed-in user.</summary>
        static JsonObject Row(Call c, JsonObject t)
        {
            var me = Me(c);
            var r = new JsonObject(t.Where(p => !Internal.Contains(p.Key)).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
            foreach (var p in (IEnumerable<KeyValuePair<string, JsonNode>>)Doc(c, t) ?? [])
                if (p.Key.StartsWith("DOC_"))
                    r[p.Key] = p.Value?.DeepClone();
            foreach (var key in new[] { "NAME", "DESCRIPT", "DATEPLAN", "STATUS" })
                r[key] ??= "";
            r["PRIORITY"] ??= 0;
            var children = Tasks(c).Where(x => I(x, "PARENTID") == I(t, "ID")).ToList();
            var own = OwnKey(t);
            r["ISMY"] = Performs(t, me);
            r["ISFAVORITE"] = Has(t, "PINNED", me);
            r["ISREAD"] = Has(t, "READ", me) || S(t, "ADDEDID") == me ? 1 : 0;
            r["ROLE"] = S(t, "PERFORMERID") == me ? "EXECUTOR" : Parts(t).Where(p => S(p, "USERID") == me).Select(p => S(p, "ROLE")).FirstOrDefault() ?? "";
            r["ADDEDFIO"] = U(c, S(t, "ADDEDID"))?.Name;
            r["ADDEDPHOTO"] = U(c, S(t, "ADDEDID"))?.Photo;
            r["PERFORMER"] = U(c, S(t, "PERFORMERID"))?.Name;
            r["PERFORMERPHOTO"] = U(c, S(t, "PERFORMERID"))?.Photo;
            r["CHILDCOUNT"] = children.Count;
            r["CHILDDONECOUNT"] = children.Count(x => S(x, "STATUS") == "+");
            r["HASORIG"] = Atts(c).Any(a => S(a, "KEY") == own) ? 1 : 0;
            r["HASCOMM"] = Comments(c).Any(m => S(m, "KEY") == own) ? 1 : 0;
            r["PARTICIPANTS"] = new JsonArray(Parts(t).Select(p => (JsonNode)new JsonObject
            {
                ["USERID"] = S(p, "USERID"), ["USERFIO"] = U(c, S(p, "USERID"))?.Name, ["NAME"] = U(c, S(p, "USERID"))?.Name, ["ROLE"] = S(p, "ROLE"),
            }).ToArray());
            return r;
        }

        /// <summary>The tasks of a list: STATUS (statuses, comma-separated), INCONTROL (0 mine, 1 observed, 2 my subordinates', 3 from me,
        /// 4 pinned), the folder, HELPEREXEC (only those my assistant works on as co-executor), DATEFROM/DATETO (plan date).</summary>
        static IEnumerable<JsonObject> Filter(Call c, string folder)
        {
            var me = Me(c);
            var statuses = (c.Str("STATUS") ?? ",*,?").Split(',');
            var assistant = S(Extra(c, me), "ASSISTANT");
            var helper = c.Params?["HELPEREXEC"] is JsonNode h && B(new JsonObject { ["H"] = h.DeepClone() }, "H");
            DateTime? from = D(c.Str("DATEFROM")), to = D(c.Str("DATETO"));
            return Tasks(c).Where(t => statuses.Contains(S(t, "STATUS") ?? "")
                && c.Get<int>("INCONTROL") switch
                {
                    0 => Performs(t, me),
                    1 => Parts(t, "OBSERVER").Any(p => S(p, "USERID") == me),
                    2 => S(Extra(c, S(t, "PERFORMERID")), "MANAGER") == me,
                    3 => S(t, "ADDEDID") == me && S(t, "PERFORMERID") != me,
                    4 => Has(t, "PINNED", me),
                    _ => false,
                }
                && (string.IsNullOrEmpty(folder) || S(t, "FOLDER") == folder)
                && (!helper || assistant != null && Parts(t, "COEXECUTOR").Any(p => S(p, "USERID") == assistant))
                && (from == null || D(S(t, "DATEPLAN")) >= from) && (to == null || D(S(t, "DATEPLAN")) <= to))
                .OrderBy(t => D(S(t, "DATEPLAN")) ?? DateTime.MaxValue);
        }

        [Method("SM.GETPROPERTIES")]
        static object GetProperties(Call c)
        {
            var properties = new JsonObject(c.Store.Section<Dictionary<string, JsonNode>>("smProperties").Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
            properties["SUCCESS"] = true;
            if (Environment.GetEnvironmentVariable("SM_ITVERSION") is string version)
                properties["ITVERSION"] = version;
            properties["EXISTSHELPER"] = S(Extra(c, Me(c)), "ASSISTANT") != null;
            return properties;
        }

        [Method("GETUSERSINFO")]
        static object GetUsers(Call c) => c.Store.Users.Select(u => new { USERID = u.Id, FIO = u.Name, PHOTO = u.Photo }).ToList();

        [Method("SM.GETFOLDERS")]
        static object GetFolders(Call c) => c.Store.Section<List<JsonObject>>("smFolders").Select(f => new
        {
            NAME = S(f, "NAME"), CODE = S(f, "CODE") ?? "", COUNT = Filter(c, S(f, "CODE")).Count(t => !Has(t, "READ", Me(c))),
        }).ToList();

        [Method("DESKTOP.GETTASKSFOLDERS")]
        static object GetFoldersOld(Call c) => GetFolders(c);

        [Method("SM.GETTASKS")]
        static object GetTasks(Call c)
        {
            var rows = Filter(c, c.Str("FOLDER"));
            return (c.Get<int>("COUNT") > 0 ? rows.Take(c.Get<int>("COUNT")) : rows).Select(t => Row(c, t)).ToList();
        }

        [Method("DOCMANAGER.GETTASKS")]
        static object GetTasksOld(Call c) => GetTasks(c);

        [Method("SM.GETTASKSBYID")]
        static object GetTasksById(Call c) => (c.Get<List<int>>("idList") ?? []).Select(id => Task(c, id)).Where(t => Sees(c, t)).Select(t => Row(c, t)).ToList();

        [Method("DESKTOP.GETSEARCHDOCUMENTS")]
        static object Search(Call c)
        {
            var text = c.Str("searchText")?.Trim();
            bool has(JsonObject o, params string[] keys) => keys.Any(k => S(o, k)?.Contains(text, StringComparison.CurrentCultureIgnoreCase) == true);
            return string.IsNullOrEmpty(text) ? new List<JsonObject>()
                : Tasks(c).Where(t => Sees(c, t) && (has(t, "NAME", "DESCRIPT") || Doc(c, t) is JsonObject d && has(d, "DOC_CAPTION", "DOC_TEXT"))).Select(t => Row(c, t)).ToList();
        }

        /// <summary>A task with its attachments, comments, subtasks and form (TaskDetails); reading it marks it read.</summary>
        static JsonObject Details(Call c, JsonObject t)
        {
            if (!Sees(c, t))
                return new JsonObject();
            Mark(t, "READ", Me(c), true);
            var r = Row(c, t);
            var own = OwnKey(t);
            var doc = Doc(c, t);
            foreach (var p in (IEnumerable<KeyValuePair<string, JsonNode>>)doc ?? [])
                if (!r.ContainsKey(p.Key) && p.Key is not ("ROUTE" or "CONFIRM" or "STATUS"))
                    r[p.Key] = p.Value?.DeepClone();
            var viewed = D(c.Store.Section<Dictionary<string, string>>("smViews").GetValueOrDefault(Me(c) + "|" + own + "|COMMENTS"));
            r["HASNEWCOMMENTS"] = Comments(c).Any(m => S(m, "KEY") == own && S(m, "USERID") != Me(c) && (viewed == null || D(S(m, "DATE")) > viewed));
            r["PARENTTASK"] = Task(c, I(t, "PARENTID")) is JsonObject parent ? Row(c, parent) : new JsonObject { ["ID"] = 0 };
            r["ORIGINALS"] = new JsonArray(Atts(c).Where(a => S(a, "KEY") == own).Select(a => (JsonNode)AttRow(c, a)).ToArray());
            r["COMMENTS"] = new JsonArray(Comments(c).Where(m => S(m, "KEY") == own).Select(m => (JsonNode)new JsonObject
            {
                ["USER"] = U(c, S(m, "USERID"))?.Name, ["USERID"] = S(m, "USERID"), ["DATE"] = S(m, "DATE"), ["TEXT"] = S(m, "TEXT"), ["ISAGREE"] = S(m, "ISAGREE") ?? "",
            }).ToArray());
            r["CHILDTASKS"] = new JsonArray(Tasks(c).Where(x => I(x, "PARENTID") == I(t, "ID")).Select(x => (JsonNode)Row(c, x)).ToArray());
            if (B(t, "ISGENERATE"))
                r["PARENTTASKS"] = new JsonArray(Tasks(c).Where(x => x != t && doc != null && DocKey(x) == DocKey(doc) && !B(x, "ISGENERATE")).Select(x => (JsonNode)Row(c, x)).ToArray());
            if (t["EXTERNALPARAMS"] is JsonObject external)
            {
                var ext = external.DeepClone().AsObject();
                if (S(external, "FORM") is string code)
                    ext["FORM"] = Form(c, code, S(t, "SUBMISSION"), new JsonObject { ["TASKID"] = I(t, "ID") });
                r["EXTERNALPARAMS"] = ext;
            }
            return r;
        }

        [Method("SM.TASK.GETINFO")]
        static object GetInfo(Call c) => Details(c, Task(c, c.Get<int>("id")));

        [Method("DOCMANAGER.GETTASKINFO")]
        static object GetInfoOld(Call c) => GetInfo(c);

        /// <summary>A document by its key: the user's own task on it, else another they see, else the document alone (ID 0).</summary>
        [Method("DOCMANAGER.GETDOCINFO")]
        static object GetDocInfo(Call c)
        {
            var doc = Doc(c, c.Params);
            if (doc == null)
                return new JsonObject();
            var task = Tasks(c).Where(t => Doc(c, t) == doc && Sees(c, t)).OrderBy(t => Performs(t, Me(c)) ? 0 : 1).FirstOrDefault();
            if (task != null)
                return Details(c, task);
            var r = new JsonObject(doc.Where(p => p.Key is not ("ROUTE" or "CONFIRM")).Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
            r["ID"] = 0;
            r["NAME"] = S(doc, "DOC_CAPTION");
            r["DESCRIPT"] = S(doc, "DOC_TEXT");
            r["DATEPLAN"] = S(doc, "DOC_PLANDATE") ?? "";
            r["PRIORITY"] = 0;
            r["PARENTTASK"] = new JsonObject { ["ID"] = 0 };
            r["ORIGINALS"] = new JsonArray(Atts(c).Where(a => S(a, "KEY") == DocKey(doc)).Select(a => (JsonNode)AttRow(c, a)).ToArray());
            return r;
        }

        [Method("SM.SAVEVIEWDATE")]
        static object SaveViewDate(Call c)
        {
            c.Store.Section<Dictionary<string, string>>("smViews")[Me(c) + "|" + KeyOf(c.Params?["OBJECT"]) + "|" + c.Str("PAGEID")] = Now;
            return Result(null);
        }

        static object Pin(Call c, bool on)
        {
            var t = Task(c, c.Get<int>("ID"));
            if (!Sees(c, t))
                return Result("There is no such task.");
            Mark(t, "PINNED", Me(c), on);
            return Result(null);
        }

        [Method("SM.TASK.PIN")]
        static object PinTask(Call c) => Pin(c, true);

        [Method("SM.TASK.UNPIN")]
        static object UnpinTask(Call c) => Pin(c, false);

        /// <summary>Sets a task's status ("" plan, "*" in work, "+" done): its performers may; its author may return it to work. A generated
        /// task moves with its document (WFA_MOVE); NEEDCOMM needs a comment to finish; a task with a form needs the form's submission.</summary>
        static string Complete(Call c, JsonObject t, string status, string comment, string submissions)
        {
            submissions = submissions?.Trim().Trim('"');
            if (!Sees(c, t))
                return "There is no such task.";
            if (status is not ("" or "*" or "+"))
                return "Unknown status " + status + ".";
            if (B(t, "ISGENERATE"))
                return "A generated task moves with its document: approve or reject it.";
            if (!Performs(t, Me(c)) && !(S(t, "ADDEDID") == Me(c) && status == ""))
                return "Only the performer can change the status of the task.";
            if (status == "+" && B(t, "NEEDCOMM") && string.IsNullOrWhiteSpace(comment))
                return "The task needs a comment on its result.";
            var hasForm = S(t["EXTERNALPARAMS"], "FORM") != null;
            if (status == "+" && hasForm && (string.IsNullOrEmpty(submissions) || submissions == "{}"))
                return "Fill in the task's form first.";
            t["STATUS"] = status;
            t["DATEFACT"] = status == "+" ? Now : null;
            if (hasForm && status == "+")
                t["SUBMISSION"] = submissions;
            if (!string.IsNullOrWhiteSpace(comment))
                AddComment(c, OwnKey(t), comment, status == "+" ? "+" : "");
            return null;
        }

        [Method("SM.TASK.COMPLETE")]
        static object CompleteTask(Call c) => Result(Complete(c, Task(c, c.Get<int>("taskID")), c.Str("status") ?? "", c.Str("comment"), c.Str("submissions")));

        [Method("DESKTOP.TASK.COMPLETE")]
        static object CompleteTaskOld(Call c) => Complete(c, Task(c, c.Get<int>("taskID")), c.Str("status") ?? "", c.Str("comment"), "{\"old\":1}") == null;

        /// <summary>The user's decision on a generated document task: 1 approves (after the signatures its SIGNTYPE asks for, and a yes to the
        /// document's CONFIRM question), passing it to the next approver of the ROUTE; 0 rejects it, with a reason.</summary>
        [Method("WFA_MOVE")]
        static object Move(Call c)
        {
            var t = Task(c, c.Get<int>("taskID"));
            var doc = Doc(c, c.Params);
            object fail(string log) => new { SUCCESS = false, HIDEDOC = false, LOG = log };
            if (t == null || doc == null || Doc(c, t) != doc || !Performs(t, Me(c)) || !B(t, "ISGENERATE") || S(t, "STATUS") is "+" or "-")
                return fail("The document is not waiting for your decision.");
            var approve = c.Get<int>("MOVEMODE") == 1;
            var comment = c.Str("COMMENT");
            if (!approve && string.IsNullOrWhiteSpace(comment))
                return fail("Give the reason for the rejection.");
            if (approve)
            {
                var types = (S(doc, "DLPSIGNDOCTYPES") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                var atts = Atts(c).Where(a => S(a, "KEY") == DocKey(doc)).ToList();
                var toSign = types.Length > 0 ? atts.Where(a => types.Contains(S(a, "TYPE"))) : atts.Take(1);
                if (S(t, "SIGNTYPE") == "DLPSIGNDOC" && toSign.Any(a => !(a["SIGNATURES"] as JsonArray ?? []).Any(s => S(s, "USERID") == Me(c))))
                    return fail("Sign the document's attachments first.");
                if (S(t, "SIGNTYPE") == "DLPSIGNRES" && !B(t, "RESSIGNED"))
                    return fail("Sign the resolution first.");
                if (S(doc, "CONFIRM") is string question)
                {
                    if (c.Params?["DIALOG"] is not JsonObject dialog)
                        return new { SUCCESS = false, HIDEDOC = false, LOG = "", PARAMS = new { DIALOG = "YESNO", MESSAGE = question } };
                    if (!B(dialog, "RESULT"))
                        return fail("The approval is cancelled.");
                }
            }
            t["STATUS"] = approve ? "+" : "-";
            t["DATEFACT"] = Now;
            if (!string.IsNullOrWhiteSpace(comment))
                AddComment(c, DocKey(doc), comment, approve ? "+" : "-");
            var next = (doc["ROUTE"] as JsonArray ?? []).Select(n => n?.ToString()).SkipWhile(id => id != Me(c)).Skip(1).FirstOrDefault();
            if (approve && next != null)
            {
                var task = t.DeepClone().AsObject();
                foreach (var key in new[] { "STATUS", "DATEFACT", "READ", "PINNED", "RESSIGNED" })
                    task.Remove(key);
                task["ID"] = NewId(Tasks(c));
                task["PERFORMERID"] = next;
                task["DATEADD"] = Now;
                Tasks(c).Add(task);
            }
            else
                doc["STATUS"] = approve ? "+" : "-";
            return new { SUCCESS = true, HIDEDOC = true, LOG = "", DATE_K = Now };
        }

        /// <summary>A resolution file for the user's DLPSIGNRES task, made as an attachment of the document for them to sign.</summary>
        [Method("DESKTOP.DOCUMENT.SIGNTASKS")]
        static object SignTasks(Call c)
        {
            var t = Task(c, c.Get<int>("ID"));
            var doc = t == null ? null : Doc(c, t);
            if (doc == null || !Performs(t, Me(c)) || S(t, "SIGNTYPE") != "DLPSIGNRES" || S(t, "STATUS") is "+" or "-")
                return new { ERRORMESSAGE = "There is no resolution of yours to sign." };
            var text = $"Resolution on {S(doc, "DOC_TYPE")} {S(doc, "DOC_CAPTION")}\n{S(t, "NAME")}\nBy {c.User.Name}, {Now}\n";
            var att = AddAttachment(c, DocKey(doc), "resolution-" + S(t, "ID") + ".txt", c.Store.AddFile("resolution.txt", Encoding.UTF8.GetBytes(text)), "RESOLUTION");
            return new { ID = (long)I(att, "ID"), FILETYPE = "txt", FILENAME = TempCopy(c, att), SignDocumentTasksResult = new { TASKID = I(t, "ID"), ATTACHMENTID = I(att, "ID") } };
        }

        [Method("DESKTOP.DOCUMENT.AFTERSIGNTASK")]
        static object AfterSignTask(Call c)
        {
            var result = c.Params?["documentSignResult"];
            var t = Task(c, I(result, "TASKID"));
            var att = Att(c, I(result, "ATTACHMENTID"));
            if (t == null || !Performs(t, Me(c)) || att == null || Verified(c, att, c.Str("signature")) == null)
                return false;
            t["RESSIGNED"] = true;
            return true;
        }

        /// <summary>The performer of a task not yet started gives it back to its author with a reason.</summary>
        [Method("SM.TASK.CHANGEEXECUTOR")]
        static object ChangeExecutor(Call c)
        {
            var t = Task(c, c.Get<int>("ID"));
            if (!Sees(c, t) || S(t, "PERFORMERID") != Me(c) || S(t, "STATUS") != "" || B(t, "ISGENERATE"))
                return Result("Only the performer can return a task that is not started.");
            if (string.IsNullOrWhiteSpace(c.Str("COMMENT")))
                return Result("Give the reason for the return.");
            t["PERFORMERID"] = S(t, "ADDEDID");
            Mark(t, "READ", S(t, "ADDEDID"), false);
            AddComment(c, OwnKey(t), c.Str("COMMENT"), "-");
            return Result(null);
        }

        static string Delete(Call c, JsonObject t)
        {
            if (!Sees(c, t) || S(t, "ADDEDID") != Me(c))
                return "Only the author can delete a task.";
            Tasks(c).Remove(t);
            Comments(c).RemoveAll(m => S(m, "KEY") == "TASK:" + S(t, "ID"));
            Atts(c).RemoveAll(a => S(a, "KEY") == "TASK:" + S(t, "ID"));
            return null;
        }

        [Method("SM.DELETETASK")]
        static object DeleteTask(Call c) => Result(Delete(c, Task(c, c.Get<int>("ID"))));

        [Method("DESKTOP.DELETETASK")]
        static object DeleteTaskOld(Call c) => Delete(c, Task(c, c.Get<int>("ID"))) == null;

        /// <summary>A new task (PARAMETERS: USERID the performer, NAME, DATE, TEXT, NEEDAPPROV, NEEDCOMM, PARENTTASKID, PARTICIPANTS) on a
        /// document or case key or none; when its author's tasks need their signature, AttachmentId names the task's file to sign.</summary>
        static object Add(Call c, JsonNode key, JsonNode p)
        {
            var me = Me(c);
            var parent = Task(c, I(p, "PARENTTASKID"));
            if (string.IsNullOrWhiteSpace(S(p, "NAME")))
                return new { SUCCESS = false, ERRORMESSAGE = "The task has no name." };
            if (U(c, S(p, "USERID")) == null)
                return new { SUCCESS = false, ERRORMESSAGE = "Choose the performer." };
            if (I(p, "PARENTTASKID") > 0 && !Sees(c, parent) || S(key, "TYPE") == "DOCUMENT" && Doc(c, key) == null)
                return new { SUCCESS = false, ERRORMESSAGE = "There is no such task or document." };
            var t = new JsonObject
            {
                ["ID"] = NewId(Tasks(c)), ["NAME"] = S(p, "NAME"), ["DESCRIPT"] = S(p, "TEXT") ?? "", ["DATEPLAN"] = S(p, "DATE") ?? "", ["DATEADD"] = Now,
                ["STATUS"] = "", ["PRIORITY"] = 0, ["ADDEDID"] = me, ["PERFORMERID"] = S(p, "USERID"), ["NEEDAPPROV"] = B(p, "NEEDAPPROV"),
                ["NEEDCOMM"] = B(p, "NEEDCOMM"), ["PARENTID"] = I(p, "PARENTTASKID"), ["CASEID"] = S(key, "TYPE") == "CASE" ? I(key, "ID") : I(parent, "CASEID"),
                ["PARTICIPANTS"] = Participants(p),
            };
            if (S(key, "TYPE") == "DOCUMENT")
                foreach (var k in new[] { "ARSO", "KEYVALUE", "KIDCOPY" })
                    t[k] = S(key, k);
            Tasks(c).Add(t);
            if (S(t, "PERFORMERID") != me)
                c.Host.Hub.Push(S(t, "PERFORMERID"), U(c, me).Name + " assigned you a task: " + S(t, "NAME"), "TASK", new { TASKID = I(t, "ID") }, S(t, "NAME"), "SMARTMANAGER");
            var sign = B(Extra(c, me), "SIGNTASKS");
            t["NEEDINITIATORSIGN"] = sign;
            return new { SUCCESS = true, ID = I(t, "ID"), AttachmentId = sign ? I(TaskFile(c, t), "ID") : 0 };
        }

        static JsonArray Participants(JsonNode p) => new((p?["PARTICIPANTS"] as JsonArray ?? []).OfType<JsonObject>()
            .Where(x => S(x, "ROLE") is "COEXECUTOR" or "OBSERVER").Select(x => (JsonNode)new JsonObject { ["USERID"] = S(x, "USERID"), ["ROLE"] = S(x, "ROLE") }).ToArray());

        [Method("SM.ADDTASK")]
        static object AddTask(Call c) => Add(c, c.Params?["OBJECT"], c.Params?["PARAMETERS"]);

        static object AddOld(Call c, string type) => JsonNode.Parse(Json.Text(Add(c, new JsonObject
        {
            ["TYPE"] = type, ["ID"] = c.Get<int>("ID"), ["ARSO"] = c.Str("ARSO"), ["KEYVALUE"] = c.Str("KEYVALUE"), ["KIDCOPY"] = c.Str("KIDCOPY"),
        }, c.Params)))["ID"]?.ToString() ?? "0";

        [Method("DESKTOP.TASK.ADD")]
        static object AddTaskOld(Call c) => AddOld(c, "");

        [Method("DESKTOP.DOCUMENT.ADDTASK")]
        static object AddDocumentTaskOld(Call c) => AddOld(c, "DOCUMENT");

        [Method("DESKTOP.CASE.ADDTASK")]
        static object AddCaseTaskOld(Call c) => AddOld(c, "CASE");

        /// <summary>Its author changes a task: USERID (the performer, then co-executors, comma-separated), NAME, DATE, TEXT, PARTICIPANTS...;
        /// a task that needs the author's signature needs it again (AttachmentId).</summary>
        static string Update(Call c, JsonObject t, JsonNode p, out int attachmentId)
        {
            attachmentId = 0;
            var performer = S(p, "USERID")?.Split(',')[0];
            if (!Sees(c, t) || S(t, "ADDEDID") != Me(c))
                return "Only the author can change the task.";
            if (string.IsNullOrWhiteSpace(S(p, "NAME")) || U(c, performer) == null)
                return "The task needs a name and a performer.";
            t["NAME"] = S(p, "NAME");
            t["DESCRIPT"] = S(p, "TEXT") ?? "";
            t["DATEPLAN"] = S(p, "DATE") ?? S(t, "DATEPLAN");
            if (S(t, "PERFORMERID") != performer)
                Mark(t, "READ", performer, false);
            t["PERFORMERID"] = performer;
            if (p?["PARTICIPANTS"] is JsonArray || S(p, "USERID") != null)
                t["PARTICIPANTS"] = Participants(p);
            foreach (var (from, to) in new[] { ("NEEDAPPROV", "NEEDAPPROV"), ("NEEDCOMMENT", "NEEDCOMM"), ("PRIORITY", "PRIORITY") })
                if (p?[from] != null)
                    t[to] = p[from].DeepClone();
            if (B(t, "NEEDINITIATORSIGN") || B(t, "HASSIGN"))
            {
                t["NEEDINITIATORSIGN"] = true;
                t["HASSIGN"] = false;
                attachmentId = I(TaskFile(c, t), "ID");
            }
            return null;
        }

        [Method("DESKTOP.UPDATETASK")]
        static object UpdateTaskOld(Call c) => Update(c, Task(c, c.Get<int>("ID")), c.Params, out _) == null;

        [Method("SM.UPDATETASK")]
        static object UpdateTask(Call c)
        {
            var error = Update(c, Task(c, c.Get<int>("ID")), c.Params?["PARAMETERS"], out var attachmentId);
            return new { SUCCESS = error == null, ERRORMESSAGE = error, ID = c.Get<int>("ID"), AttachmentId = attachmentId };
        }

        [Method("SM.CASE.BINDTASK")]
        static object BindTask(Call c)
        {
            var t = Task(c, c.Get<int>("taskId"));
            var caseId = c.Get<int>("caseId");
            if (!Sees(c, t) || !Exists(c, "CASE:" + caseId) || !c.Get<bool>("bind") && I(t, "CASEID") != caseId)
                return Result("The task is not in that case.");
            t["CASEID"] = c.Get<bool>("bind") ? caseId : 0;
            return Result(null);
        }

        static void AddComment(Call c, string key, string text, string agree = "") =>
            Comments(c).Add(new JsonObject { ["KEY"] = key, ["USERID"] = Me(c), ["DATE"] = Now, ["TEXT"] = text, ["ISAGREE"] = agree });

        static string Comment(Call c, string key, string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !Exists(c, key))
                return string.IsNullOrWhiteSpace(text) ? "The comment is empty." : "There is no such task or document.";
            AddComment(c, key, text);
            return null;
        }

        [Method("SM.ADDCOMMENT")]
        static object AddCommentNew(Call c) => Result(Comment(c, KeyOf(c.Params?["OBJECT"]), S(c.Params?["PARAMETERS"], "TEXT")));

        [Method("DESKTOP.TASK.ADDCOMMENT")]
        static object AddTaskComment(Call c) => Comment(c, "TASK:" + c.Str("ID"), c.Str("TEXT")) == null;

        [Method("DESKTOP.DOCUMENT.ADDCOMMENT")]
        static object AddDocumentComment(Call c) => Comment(c, DocKey(c.Params), c.Str("TEXT")) == null;

        [Method("DESKTOP.CASE.ADDCOMMENT")]
        static object AddCaseComment(Call c) => Comment(c, "CASE:" + c.Str("ID"), c.Str("TEXT")) == null;

        static JsonObject Att(Call c, long id) => Atts(c).FirstOrDefault(a => I(a, "ID") == id);

        static JsonObject AttRow(Call c, JsonObject a) => new()
        {
            ["ID"] = I(a, "ID"), ["NDOR"] = I(a, "NDOR"), ["FILENAME"] = S(a, "FILENAME"), ["TEMPNAME"] = "", ["USER"] = U(c, S(a, "USERID"))?.Name,
            ["DATE"] = S(a, "DATE"), ["ISMY"] = S(a, "USERID") == Me(c), ["FILEEXT"] = System.IO.Path.GetExtension(S(a, "FILENAME")).TrimStart('.'),
            ["FILESIZE"] = c.Store.Files.TryGetValue(S(a, "STORED") ?? "", out var bytes) ? bytes.Length : 0, ["COMM"] = S(a, "COMM") ?? "",
            ["ISSIGN"] = (a["SIGNATURES"] as JsonArray)?.Count > 0, ["TYPE"] = S(a, "TYPE") ?? "", ["BUSINESSOBJECTKEY"] = a["BUSINESSOBJECTKEY"]?.DeepClone() ?? -1,
            ["BUSINESSOBJECTDEFINITIONCODE"] = S(a, "BUSINESSOBJECTDEFINITIONCODE"), ["BUSINESSOBJECTKEYTYPE"] = I(a, "BUSINESSOBJECTKEYTYPE"),
        };

        static JsonObject AddAttachment(Call c, string key, string fileName, string stored, string type = null, JsonNode bo = null)
        {
            var a = new JsonObject
            {
                ["ID"] = NewId(Atts(c)), ["KEY"] = key, ["NDOR"] = Atts(c).Where(x => S(x, "KEY") == key).Select(x => I(x, "NDOR")).DefaultIfEmpty(0).Max() + 1,
                ["FILENAME"] = fileName, ["STORED"] = stored, ["USERID"] = Me(c), ["DATE"] = Now, ["TYPE"] = type,
            };
            if (S(bo, "BUSINESSOBJECTDEFINITIONCODE") != null)
                foreach (var k in new[] { "BUSINESSOBJECTDEFINITIONCODE", "BUSINESSOBJECTKEY", "BUSINESSOBJECTKEYTYPE" })
                    a[k] = bo[k]?.DeepClone();
            Atts(c).Add(a);
            return a;
        }

        /// <summary>Attaches an uploaded file (FILEPATH: its stored name) to a task, document or case the user may act on.</summary>
        static JsonObject Attach(Call c, JsonNode key, string fileName, string stored, out string error)
        {
            error = stored == null || !c.Store.Files.ContainsKey(stored) ? "The file was not uploaded." : !Exists(c, KeyOf(key)) ? "There is no such task or document." : null;
            return error == null ? AddAttachment(c, KeyOf(key), string.IsNullOrEmpty(fileName) ? stored : fileName, stored, null, key) : null;
        }

        [Method("SM.ADDATTACHMENT")]
        static object AddAttachmentNew(Call c)
        {
            var a = Attach(c, c.Params?["OBJECT"], S(c.Params?["PARAMETERS"], "FILENAME"), S(c.Params?["PARAMETERS"], "FILEPATH"), out var error);
            return new { SUCCESS = a != null, ERRORMESSAGE = error, ID = I(a, "ID") };
        }

        static JsonObject OldKey(Call c, string type) => new() { ["TYPE"] = type, ["ID"] = c.Str("id"), ["ARSO"] = c.Str("arso"), ["KEYVALUE"] = c.Str("keyValue"),
            ["KIDCOPY"] = Docs(c).FirstOrDefault(d => S(d, "ARSO") == c.Str("arso") && S(d, "KEYVALUE") == c.Str("keyValue")) is JsonObject d ? S(d, "KIDCOPY") : null };

        [Method("DESKTOP.TASK.ADDATTACHMENT")]
        static object AddTaskAttachment(Call c) => Attach(c, OldKey(c, "TASK"), c.Str("fileName"), c.Str("fileTempName"), out _) != null;

        [Method("DESKTOP.DOCUMENT.ADDATTACHMENT")]
        static object AddDocumentAttachment(Call c) => Attach(c, OldKey(c, "DOCUMENT"), c.Str("fileName"), c.Str("fileTempName"), out _) != null;

        [Method("DESKTOP.CASE.ADDATTACHMENT")]
        static object AddCaseAttachment(Call c) => Attach(c, OldKey(c, "CASE"), c.Str("fileName"), c.Str("fileTempName"), out _) != null;

        /// <summary>A copy of the attachment's file under a new temporary name, for /files.</summary>
        static string TempCopy(Call c, JsonObject a)
        {
            var name = c.Store.NextId() + "_" + S(a, "FILENAME");
            c.Store.Files[name] = c.Store.Files[S(a, "STORED")];
            return name;
        }

        static object GetFile(Call c, JsonObject a) => a == null || !Exists(c, S(a, "KEY"))
            ? new { SUCCESS = false, ERRORMESSAGE = "There is no such attachment." }
            : new { SUCCESS = true, ERRORMESSAGE = (string)null, ID = I(a, "ID"), FILENAME = TempCopy(c, a), FILETYPE = System.IO.Path.GetExtension(S(a, "FILENAME")).TrimStart('.'), PDF = false };

        static JsonObject ByNdor(Call c, string type) => Atts(c).FirstOrDefault(a => S(a, "KEY") == KeyOf(OldKey(c, type)) && I(a, "NDOR") == c.Get<int>("ndor"));

        [Method("GETATTACHMENTEX")]
        static object GetAttachment(Call c) => GetFile(c, Att(c, c.Get<long>("id")));

        [Method("DESKTOP.TASK.GETATTACHMENT")]
        static object GetTaskAttachment(Call c) => GetFile(c, ByNdor(c, "TASK"));

        [Method("WFA1ORIG")]
        static object GetDocumentAttachment(Call c) => GetFile(c, ByNdor(c, "DOCUMENT"));

        [Method("DESKTOP.CASE.GETATTACHMENT")]
        static object GetCaseAttachment(Call c) => GetFile(c, ByNdor(c, "CASE"));

        static string Remove(Call c, JsonObject a)
        {
            if (a == null || S(a, "USERID") != Me(c))
                return "Only the author of an attachment can delete it.";
            Atts(c).Remove(a);
            return null;
        }

        [Method("DELETEATTACHMENTEX")]
        static object DeleteAttachment(Call c) => Result(Remove(c, Att(c, c.Get<long>("id"))));

        [Method("DELETEATTACHMENTBYID")]
        static object DeleteAttachmentById(Call c) => Remove(c, Att(c, c.Get<long>("id"))) == null;

        [Method("DESKTOP.TASK.DELETEATTACH")]
        static object DeleteTaskAttachment(Call c) => Remove(c, ByNdor(c, "TASK")) == null;

        [Method("DESKTOP.DOCUMENT.DELETEATTACH")]
        static object DeleteDocumentAttachment(Call c) => Remove(c, ByNdor(c, "DOCUMENT")) == null;

        [Method("DESKTOP.CASE.DELETEATTACH")]
        static object DeleteCaseAttachment(Call c) => Remove(c, ByNdor(c, "CASE")) == null;

        [Method("SM.GETATTACHMENTTYPES")]
        static object GetAttachmentTypes(Call c)
        {
            var bo = c.Params?["OBJECT"];
            return c.Store.Section<List<JsonObject>>("smAttachmentTypes").Where(x => S(x, "BUSINESSOBJECTDEFINITIONCODE") == S(bo, "BUSINESSOBJECTDEFINITIONCODE"))
                .Select(x => { var r = x.DeepClone().AsObject(); r["BUSINESSOBJECTKEY"] = I(bo, "BUSINESSOBJECTKEY"); return r; }).ToList();
        }

        /// <summary>The signature's signer when it was made by a key of the test centre over the attachment's file; else null.</summary>
        static Certification.Signed Verified(Call c, JsonObject a, string signature)
        {
            var signed = signature == null ? null : c.Store.Section<Certification>("certification").Verify(signature);
            return signed != null && c.Store.Files.TryGetValue(S(a, "STORED") ?? "", out var bytes) && signed.Hash == Convert.ToBase64String(SHA256.HashData(bytes)) ? signed : null;
        }

        [Method("BEFORESIGNATTACHMENT")]
        static object BeforeSign(Call c)
        {
            var a = Att(c, c.Get<long>("id"));
            if (a == null || !Exists(c, S(a, "KEY")))
                return new { NEEDSIGN = false };
            var signed = (a["SIGNATURES"] as JsonArray ?? []).Any(s => S(s, "USERID") == Me(c));
            return new { ID = (long)I(a, "ID"), FILENAME = TempCopy(c, a), FILETYPE = System.IO.Path.GetExtension(S(a, "FILENAME")).TrimStart('.'), PDF = false, NEEDSIGN = !signed, GETKEYINFO = false };
        }

        [Method("SIGNATTACHMENT")]
        static object Sign(Call c)
        {
            var a = Att(c, c.Get<long>("id"));
            var signed = a == null || !Exists(c, S(a, "KEY")) ? null : Verified(c, a, c.Str("signature"));
            if (signed == null)
                return false;
            var p = c.Params?["signParams"];
            var signature = new JsonObject
            {
                ["ID"] = NewId(Atts(c).SelectMany(x => x["SIGNATURES"] as JsonArray ?? [])), ["SIGNATURE"] = c.Str("signature"), ["USERID"] = Me(c), ["DATEADD"] = Now,
                ["SIGNDATE"] = S(signed.Info, "DateSign"), ["FIO"] = signed.Signer, ["EMAIL"] = S(signed.Info, "Email"), ["KEYCENTER"] = S(signed.Info, "KeyCertificationCenter"),
                ["KEYNUMBER"] = S(signed.Info, "KeyNumber"), ["VERIFICATION"] = "+", ["VERIFICATIONDATE"] = Now,
            };
            foreach (var k in new[] { "POST", "ORGANIZATION", "CITY", "ORGANIZATIONSTATECODE", "USERSTATECODE" })
                signature[k] = S(p, k) ?? "";
            List(a, "SIGNATURES").Add(signature);
            return true;
        }

        static (JsonObject Attachment, JsonObject Signature) SignatureById(Call c, int id) => Atts(c).SelectMany(a => (a["SIGNATURES"] as JsonArray ?? [])
            .OfType<JsonObject>().Select(s => (a, s))).FirstOrDefault(x => I(x.s, "ID") == id && Exists(c, S(x.a, "KEY")));

        [Method("GETATTACHMENTSIGNATURES")]
        static object GetSignatures(Call c) => (Att(c, c.Get<long>("id")) is JsonObject a && Exists(c, S(a, "KEY")) ? a["SIGNATURES"] as JsonArray ?? [] : [])
            .OfType<JsonObject>().Select(s => { var r = s.DeepClone().AsObject(); r["USERADD"] = U(c, S(s, "USERID"))?.Name; r["COMM"] = ""; return r; }).ToList();

        /// <summary>Checks a stored signature again, against the attachment's file and the centre.</summary>
        [Method("VERIFYATTACHMENTSIGNATURE")]
        static object VerifySignature(Call c)
        {
            var (a, s) = SignatureById(c, c.Get<int>("id"));
            if (s == null)
                return new { VERIFICATION = "-" };
            s["VERIFICATION"] = Verified(c, a, S(s, "SIGNATURE")) == null ? "-" : "+";
            s["VERIFICATIONDATE"] = Now;
            return s;
        }

        [Method("UPDATEATTACHMENTSIGNATURE")]
        static object UpdateSignature(Call c)
        {
            var (_, s) = SignatureById(c, c.Get<int>("id"));
            if (s == null || S(c.Params?["signatureParams"], "VERIFICATION") is not ("+" or "-"))
                return false;
            s["VERIFICATION"] = S(c.Params["signatureParams"], "VERIFICATION");
            s["VERIFICATIONDATE"] = Now;
            return true;
        }

        /// <summary>The task's file that its author signs: made anew from the task as it is now.</summary>
        static JsonObject TaskFile(Call c, JsonObject t)
        {
            var key = "TASK:" + S(t, "ID");
            Atts(c).RemoveAll(a => S(a, "KEY") == key && S(a, "TYPE") == "TASKFILE");
            var text = $"Task {S(t, "ID")}: {S(t, "NAME")}\nPerformer: {U(c, S(t, "PERFORMERID"))?.Name}\nPlan date: {S(t, "DATEPLAN")}\n{S(t, "DESCRIPT")}\n";
            return AddAttachment(c, key, "task-" + S(t, "ID") + ".txt", c.Store.AddFile("task.txt", Encoding.UTF8.GetBytes(text)), "TASKFILE");
        }

        [Method("SM.TASK.SIGN.GET")]
        static object SignGet(Call c)
        {
            var t = Task(c, c.Get<int>("ID"));
            if (!Sees(c, t) || S(t, "ADDEDID") != Me(c) || !B(t, "NEEDINITIATORSIGN"))
                return Result("The task does not wait for your signature.");
            var file = TaskFile(c, t);
            return new { SUCCESS = true, ID = I(t, "ID"), AttachmentId = I(file, "ID"), AttachmentFilename = TempCopy(c, file) };
        }

        [Method("SM.TASK.SIGN.SAVE")]
        static object SignSave(Call c)
        {
            var info = c.Params?["INFO"];
            var t = Task(c, I(info, "ID"));
            var file = Att(c, I(info, "AttachmentId"));
            if (!Sees(c, t) || S(t, "ADDEDID") != Me(c) || file == null || S(file, "KEY") != "TASK:" + S(t, "ID") || Verified(c, file, S(info, "AttachmentSignature")) == null)
                return Result("The signature is not valid for the task.");
            t["HASSIGN"] = true;
            t["NEEDINITIATORSIGN"] = false;
            t["SIGNEDBY"] = Me(c);
            t["SIGNEDAT"] = Now;
            return Result(null);
        }

        [Method("SM.TASK.SIGN.CHECK")]
        static object SignCheck(Call c)
        {
            var t = Task(c, c.Get<int>("ID"));
            return new
            {
                MESSAGE = !Sees(c, t) ? "There is no such task." : B(t, "HASSIGN") ? $"Signed by {U(c, S(t, "SIGNEDBY"))?.Name} on {S(t, "SIGNEDAT")}."
                    : B(t, "NEEDINITIATORSIGN") ? "The task waits for its author's signature." : "The task is not signed.",
            };
        }

        /// <summary>A form as FORMIO.GET gives it: components, submission and properties as JSON text.</summary>
        static JsonObject Form(Call c, string code, string submission, JsonObject properties) =>
            c.Store.Section<Dictionary<string, JsonObject>>("smForms").TryGetValue(code ?? "", out var form) ? new JsonObject
            {
                ["UNFORMIO"] = code, ["COMPONENTS"] = form["COMPONENTS"]?.ToJsonString(), ["SUBMISSION"] = submission ?? form["SUBMISSION"]?.ToJsonString() ?? "{}",
                ["PROPERTIES"] = properties.ToJsonString(), ["customStyles"] = "",
            } : new JsonObject();

        static string Code(Call c) => c.Str("formCode") ?? c.Str("unFormIo");
        static JsonNode Props(Call c) => c.Params?["parameters"] ?? c.Params?["properties"];
        static JsonObject Parse(string json) { try { return JsonNode.Parse(json ?? "", Json.Nodes) as JsonObject; } catch (System.Text.Json.JsonException) { return null; } }

        [Method("FORMIO.GET")]
        static object FormGet(Call c) => Form(c, Code(c), null, Parse(S(Props(c), "params")) ?? new JsonObject());

        /// <summary>Checks the submission's data against the form's required and number fields and keeps it on the form's task.</summary>
        [Method("FORMIO.SUBMIT")]
        static object FormSubmit(Call c)
        {
            var submission = Parse(S(Props(c), "submission"));
            var data = submission?["data"] as JsonObject ?? submission;
            if (!c.Store.Section<Dictionary<string, JsonObject>>("smForms").TryGetValue(Code(c) ?? "", out var form) || data == null)
                return Result("There is no such form or no data.");
            foreach (var field in (form["COMPONENTS"] as JsonArray ?? []).OfType<JsonObject>().Where(f => S(f, "key") != null))
            {
                var value = S(data, S(field, "key"));
                if (string.IsNullOrWhiteSpace(value) && B(field["validate"], "required"))
                    return Result(S(field, "label") + " is required.");
                if (!string.IsNullOrWhiteSpace(value) && S(field, "type") == "number" && !decimal.TryParse(value, out _))
                    return Result(S(field, "label") + " must be a number.");
            }
            var task = Task(c, I(Parse(S(Props(c), "params")), "TASKID"));
            if (task != null && Sees(c, task))
                task["SUBMISSION"] = new JsonObject { ["data"] = data.DeepClone() }.ToJsonString();
            return new { SUCCESS = true, SUBMISSION = new { data } };
        }

        /// <summary>Rows of the TABLENAME table whose FIELDNAME contains SEARCHVALUE, at most COUNTROETOSELECT; the best is an exact match.</summary>
        [Method("FORMIO.ITEMAUTOCOMPLETE")]
        static object FormAutocomplete(Call c)
        {
            var p = Props(c);
            string name = S(p, "FIELDNAME"), search = S(p, "SEARCHVALUE") ?? "";
            var rows = c.Store.Section<Dictionary<string, List<JsonObject>>>("smTables").GetValueOrDefault(S(p, "TABLENAME") ?? "", [])
                .Where(r => S(r, name)?.Contains(search, StringComparison.CurrentCultureIgnoreCase) == true).Take(I(p, "COUNTROETOSELECT") > 0 ? I(p, "COUNTROETOSELECT") : 10).ToList();
            return new { MOSTSUITABLEVALUE = rows.FirstOrDefault(r => string.Equals(S(r, name), search, StringComparison.CurrentCultureIgnoreCase)) ?? rows.FirstOrDefault(), VALUES = rows };
        }

        /// <summary>A form's event (EVENTS in smForms): sets its TARGET field to the product of its FACTORS fields.</summary>
        [Method("FORMIO.CUSTOMEVENT")]
        static object FormEvent(Call c)
        {
            var p = Props(c);
            var submission = Parse(S(p, "SUBMISSION")) ?? new JsonObject();
            var data = submission["data"] as JsonObject ?? (JsonObject)(submission["data"] = new JsonObject());
            var forms = c.Store.Section<Dictionary<string, JsonObject>>("smForms");
            if (!forms.TryGetValue(Code(c) ?? "", out var form) || form["EVENTS"]?[S(p, "EVENTCODE") ?? ""] is not JsonObject ev)
                return Result("The form has no event " + S(p, "EVENTCODE") + ".");
            decimal product = 1;
            foreach (var factor in (ev["FACTORS"] as JsonArray ?? []).Select(f => f?.ToString()))
                product *= decimal.TryParse(S(data, factor), out var v) ? v : 0;
            data[S(ev, "TARGET")] = product;
            return new { SUCCESS = true, SUCCESSMESSAGE = "", SUBMISSION = submission.ToJsonString() };
        }

        /// <summary>Where the form's page puts a file it adds: a one-time address under /formio.</summary>
        [Method("FORMIO.ADDCONTENT")]
        static object FormAddContent(Call c)
        {
            var name = S(Props(c), "fileName");
            if (string.IsNullOrWhiteSpace(name))
                return Result("The file has no name.");
            var token = Store.NewKey();
            c.Store.Section<Dictionary<string, string>>("smFormUploads")[token] = Me(c) + "|" + System.IO.Path.GetFileName(name);
            return new { SUCCESS = true, URL = c.Host.BaseUrl + "/formio/" + token, PARAMS = new { storage = "url" } };
        }

        /// <summary>The address of a file that a form's page added, or of a stored file, by its name.</summary>
        [Method("FORMIO.DOWNLOADCONTENT")]
        static object FormDownloadContent(Call c)
        {
            var name = S(Props(c), "fileName");
            var stored = c.Store.Section<Dictionary<string, string>>("smFormFiles").GetValueOrDefault(name ?? "") ?? (c.Store.Files.ContainsKey(name ?? "") ? name : null);
            return new { requestResult = Result(stored == null ? "There is no file " + name + "." : null), downloadContentParams = new { url = stored == null ? null : c.Host.BaseUrl + "/files/" + Uri.EscapeDataString(stored) } };
        }

        [Routes]
        static void Map(IEndpointRouteBuilder app, ServerHost host) => app.MapPost("/formio/{token}", async (HttpContext http, string token) =>
        {
            using var content = new System.IO.MemoryStream();
            await http.Request.Body.CopyToAsync(content);
            lock (host.Store)
            {
                if (!host.Store.Section<Dictionary<string, string>>("smFormUploads").Remove(token, out var upload))
                    return Results.NotFound();
                var name = upload.Split('|')[1];
                host.Store.Section<Dictionary<string, string>>("smFormFiles")[name] = host.Store.AddFile(name, content.ToArray());
                return Json.Reply(new { url = host.BaseUrl + "/files/" + Uri.EscapeDataString(host.Store.Section<Dictionary<string, string>>("smFormFiles")[name]) });
            }
        });
    }
}
