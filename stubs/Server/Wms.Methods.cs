// Stands in for the product's back-end: the methods that document and position types offer (the Methods of their properties, Wms.cs), run on
// one row or on many, their questions and which of them the chosen rows allow. A method also holds what only this server reads: WHEN {field
// key -> value} (the rows it runs on), SETS {field key -> value} (written into the row, checked as its field), READONLY (the row's read-only
// flag after it), CONFIRM (the question asked before it) and DONE (the message after it), with {FIELD} places and {COUNT} (the rows), and
// LABEL (a ZPL label filled from each row). A type whose AccessParams has CheckValid lets a row be chosen only while it may change.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Wms
    {
        static IEnumerable<JsonObject> MethodsOf(Kind kind) => (kind.Props["Methods"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        /// <summary>The stored rows sent and the method asked (one offered in the multi-choice menu, or one for a single row).</summary>
        static (List<(JsonObject Row, Kind Kind)> Rows, JsonObject Method) Target(Call c, JsonArray sent, bool item, bool multi)
        {
            var rows = (sent ?? new JsonArray()).OfType<JsonObject>().Select(r => Stored(c, r, item)).Select(r => (r, KindOf(c, r, item))).ToList();
            var code = c.Str("Code");
            var method = rows.Count == 0 ? null : MethodsOf(rows[0].Item2).FirstOrDefault(m => Same(Str(m, "Code"), code) && Truthy(m["AvailableInMultiChoice"]) == multi);
            return (rows, method ?? throw new Refused($"There is no method {code} for these rows."));
        }

        /// <summary>Why the method can't run on the row (a WHEN value it lacks, or it would change a read-only row), or null.</summary>
        static string Bar(Call c, Kind kind, JsonObject row, JsonObject method)
        {
            var unmet = (method["WHEN"] as JsonObject ?? new JsonObject()).Where(w => !Same(Str(row["CONTENT"], w.Key), Text(w.Value)))
                .Select(w => $"{Str(Row(c, kind, row), "TITLE")}: {Str(method, "Name")} needs {kind.Fields.FirstOrDefault(f => f.Is(w.Key))?.DisplayName ?? w.Key} {Text(w.Value)}.").FirstOrDefault();
            return unmet ?? (method["SETS"] != null && !Same(Str(method, "READONLY"), "false") ? LockedText(c, kind, row) : null);
        }

        static string LockedText(Call c, Kind kind, JsonObject row) => !Locked(c, row, kind.IsItem) ? null
            : Truthy(row["ISREADONLY"]) ? $"{Str(Row(c, kind, row), "TITLE")} is read-only." : "The document is read-only.";

        static string Told(string text, List<(JsonObject Row, Kind Kind)> rows, JsonObject shown) =>
            Fill(text?.Replace("{COUNT}", rows.Count.ToString()), rows[0].Kind, shown);

        static object Question(Call c, JsonArray sent, bool item, bool multi) => Run(() =>
        {
            var (rows, method) = Target(c, sent, item, multi);
            return new { SUCCESS = true, SUCCESSMESSAGE = Told(Str(method, "CONFIRM"), rows, Row(c, rows[0].Kind, rows[0].Row)) };
        });

        /// <summary>Runs the method on every row, or on none when one can't take it: SETS and READONLY change the rows (REREAD), LABEL is sent back.</summary>
        static object Perform(Call c, JsonArray sent, bool item, bool multi) => Run(() =>
        {
            var (rows, method) = Target(c, sent, item, multi);
            var bars = rows.Select(r => Bar(c, r.Kind, r.Row, method)).Where(b => b != null).ToList();
            if (bars.Count > 0)
                throw new Refused(string.Join("\n", bars.Distinct()));
            var sets = method["SETS"] as JsonObject ?? new JsonObject();
            var changes = rows.Select(r =>
            {
                var (content, names) = (Obj(r.Row["CONTENT"]), Obj(r.Row["AUTOCOMPLETECONTENT"]));
                foreach (var (key, value) in sets)
                {
                    var f = r.Kind.Fields.FirstOrDefault(x => x.Is(key)) ?? throw new Refused($"There is no field {key}.");
                    content[f.Key] = Check(c, r.Kind, f, value, names, Str(r.Row, "ID"), out var v) is string error ? throw new Refused(error) : v;
                }
                return (r.Row, content, names);
            }).ToList();
            foreach (var (row, content, names) in changes)
            {
                (row["CONTENT"], row["AUTOCOMPLETECONTENT"]) = (content, names);
                if (method["READONLY"] != null)
                    row["ISREADONLY"] = Truthy(method["READONLY"]);
            }
            var shown = rows.Select(r => Row(c, r.Kind, r.Row)).ToList();
            var label = Str(method, "LABEL");
            return new JsonObject
            {
                ["SUCCESS"] = true, ["SUCCESSMESSAGE"] = Told(Str(method, "DONE"), rows, shown[0]), [item ? "ITEM" : "PROCESS"] = multi ? null : shown[0],
                ["ZPLLABEL"] = label == null ? null : string.Concat(shown.Select(r => Fill(label, rows[0].Kind, r))),
                ["REREAD"] = sets.Count > 0 || method["READONLY"] != null,
            };
        });

        /// <summary>Which of the asked methods (by code, or by name as the app's menu sends them) every chosen row allows.</summary>
        static object Allowed(Call c, JsonArray sent, bool item) => Run(() =>
        {
            var rows = (sent ?? new JsonArray()).OfType<JsonObject>().Select(r => Stored(c, r, item)).Select(r => (Row: r, Kind: KindOf(c, r, item))).ToList();
            var asked = (c.Params["MethodCodes"] as JsonArray ?? new JsonArray()).Select(Text);
            return new
            {
                SUCCESS = true,
                AVAILABLEMETHODCODES = asked.Where(a => rows.All(r => MethodsOf(r.Kind).FirstOrDefault(m => Same(Str(m, "Code"), a) || Same(Str(m, "Name"), a))
                    is JsonObject m && Bar(c, r.Kind, r.Row, m) == null)).ToList(),
            };
        });

        /// <summary>Checking a row where the type has CheckValid: a read-only row (or one of a read-only document) can't be chosen.</summary>
        static object Choose(Call c, JsonObject sent, bool item, bool check) => Run(() =>
        {
            var row = Stored(c, sent, item);
            var kind = KindOf(c, row, item);
            if (check && Truthy(kind.Props["AccessParams"]?["CheckValid"]) && LockedText(c, kind, row) is string text)
                throw new Refused(text);
            return new { SUCCESS = true, REREAD = false };
        });

        static JsonArray One(JsonNode row) => new(row?.DeepClone());

        [Method("WMS.CHECKPROCESSMETHODCONFIRM")]
        static object DocumentMethodQuestion(Call c) => Question(c, One(c.Params["Process"]), false, false);

        [Method("WMS.CHECKITEMMETHODCONFIRM")]
        static object PositionMethodQuestion(Call c) => Question(c, One(c.Params["Item"]), true, false);

        [Method("WMS.CHECKPROCMULTMETHODCONFIRM")]
        static object DocumentsMethodQuestion(Call c) => Question(c, c.Params["Processes"] as JsonArray, false, true);

        [Method("WMS.CHECKITEMMULTMETHODCONFIRM")]
        static object PositionsMethodQuestion(Call c) => Question(c, c.Params["Items"] as JsonArray, true, true);

        [Method("WMS.CALLPROCESSMETHOD")]
        static object DocumentMethod(Call c) => Perform(c, One(c.Params["Process"]), false, false);

        [Method("WMS.CALLITEMMETHOD")]
        static object PositionMethod(Call c) => Perform(c, One(c.Params["Item"]), true, false);

        [Method("WMS.CALLPROCESSMETHOD.MULTIPLE")]
        static object DocumentsMethod(Call c) => Perform(c, c.Params["Processes"] as JsonArray, false, true);

        [Method("WMS.CALLITEMMETHOD.MULTIPLE")]
        static object PositionsMethod(Call c) => Perform(c, c.Params["Items"] as JsonArray, true, true);

        [Method("WMS.GETPROCAVAILABLEMULTMETH")]
        static object DocumentsMethods(Call c) => Allowed(c, c.Params["Processes"] as JsonArray, false);

        [Method("WMS.GETITEMAVAILABLEMULTMETH")]
        static object PositionsMethods(Call c) => Allowed(c, c.Params["Items"] as JsonArray, true);

        [Method("WMS.MULTIPLE.CHOOSEPROCESS")]
        static object ChooseDocument(Call c) => Choose(c, c.Params["Process"] as JsonObject, false, c.Params["ProcessIsChecked"]?.GetValue<bool>() == true);

        [Method("WMS.MULTIPLE.CHOOSEITEM")]
        static object ChooseItem(Call c) => Choose(c, c.Params["Item"] as JsonObject, true, c.Params["ItemIsChecked"]?.GetValue<bool>() == true);
    }
}
