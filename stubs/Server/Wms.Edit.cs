// Stands in for the product's back-end: the warehouse methods (WMS.*) that fill, check and store documents and positions: field defaults,
// field checks, save questions, saves, deletes, multi-edit and autocomplete lists. The store is described in Wms.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    public static partial class Wms
    {
        /// <summary>The fields of the documents (processPositionId empty) or of a position type, with their =defaults worked out.</summary>
        [Method("WMS.GETACTUALCONTENTFIELDS")]
        static object ActualFields(Call c) => Run(() =>
        {
            var kind = KindOf(c, c.Str("processId"), c.Str("processPositionId"));
            var fields = Obj(kind.Props)["Fields"] as JsonArray ?? new JsonArray();
            foreach (var field in fields.OfType<JsonObject>())
                field["DEFAULTVALUE"] = Default(c, kind, field.Deserialize<Field>(Json.Read));
            return new { SUCCESS = true, CONTENTFIELDS = fields };
        });

        static JsonNode Default(Call c, Kind kind, Field f) => Text(f.DefaultValue)?.ToUpperInvariant() switch
        {
            "=TODAY" => DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss"),
            "=NOW" => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
            "=USER" => c.User.Name,
            "=NEXT" => Next(Rows(c, kind.IsItem).Where(r => Same(Str(r, "TYPE"), kind.ItemType ?? kind.TypeId)).Select(r => Str(r["CONTENT"], f.Key))),
            _ => f.DefaultValue?.DeepClone(),
        };

        /// <summary>The value after the highest stored one that ends in digits, with its prefix and width: R-0012 -> R-0013.</summary>
        static string Next(IEnumerable<string> values)
        {
            var last = values.Select(v => Regex.Match(v ?? "", @"^(.*?)(\d+)$")).Where(m => m.Success)
                .OrderByDescending(m => long.Parse(m.Groups[2].Value)).FirstOrDefault();
            return last == null ? "1" : last.Groups[1].Value + (long.Parse(last.Groups[2].Value) + 1).ToString().PadLeft(last.Groups[2].Length, '0');
        }

        /// <summary>Checks a value against its field and returns it in stored form (numbers as numbers, dates as ISO text), or the error.</summary>
        static string Check(Call c, Kind kind, Field f, JsonNode sent, JsonObject names, string id, out JsonNode value)
        {
            var text = Text(sent)?.Trim();
            value = sent?.DeepClone();
            if (string.IsNullOrEmpty(text) || sent is JsonArray { Count: 0 } || f.Type == "D" && DateTime.TryParse(text, Inv, out var none) && none.Year == 1)
            {
                value = f.Type == "M" ? new JsonArray() : f.Type == "C" ? false : f.Type is "N" or "D" ? null : "";
                return f.Required && f.Type != "C" ? $"{f.DisplayName} is required." : null;
            }
            switch (f.Type)
            {
                case "N":
                    if (!decimal.TryParse(text.Replace(',', '.'), NumberStyles.Number, Inv, out var n))
                        return $"{f.DisplayName} must be a number.";
                    var digits = Math.Truncate(Math.Abs(n)).ToString(Inv).TrimStart('0').Length;
                    if (f.Length > 0 && (digits > Math.Max(1, f.Length - f.Precision) || decimal.Round(n, f.Precision) != n))
                        return $"{f.DisplayName} takes up to {Math.Max(1, f.Length - f.Precision)} digits and {f.Precision} after the point.";
                    if (n < f.Min || n > f.Max)
                        return $"{f.DisplayName} must be from {f.Min} to {f.Max}.";
                    value = Scaled(n, f.Precision);
                    break;
                case "S":
                case "E":
                    if (f.Length > 0 && text.Length > f.Length)
                        return $"{f.DisplayName} is longer than {f.Length} characters.";
                    value = text;
                    break;
                case "D":
                    if (!DateTime.TryParse(text, Inv, out var date))
                        return $"{f.DisplayName} is not a date.";
                    value = (f.DateTimeFormat == 0 ? date.Date : date).ToString("yyyy-MM-ddTHH:mm:ss");
                    break;
                case "C":
                    value = Truthy(sent);
                    break;
                case "A" when f.List != null:
                    var chosen = Choice(c, f, text);
                    if (chosen == null)
                        return $"{f.DisplayName}: there is no {text}.";
                    if (Str(chosen, "Refuse") is string refused)
                        return refused;
                    value = Str(chosen, "Code");
                    names[f.Key] = Str(chosen, "Name");
                    break;
                case "M":
                    var ids = (sent as JsonArray ?? JsonNode.Parse(text) as JsonArray ?? new JsonArray()).Select(Text).ToList();
                    if (ids.FirstOrDefault(i => f.MultiSelectionContent?.ContainsKey(i) != true) is string unknown)
                        return $"{f.DisplayName}: there is no {unknown}.";
                    value = new JsonArray(ids.Select(i => (JsonNode)i).ToArray());
                    break;
            }
            var same = Text(value);
            if (f.Unique && Rows(c, kind.IsItem).Any(r => Str(r, "ID") != id && Same(Str(r, "TYPE"), kind.ItemType ?? kind.TypeId) && Same(Str(r["CONTENT"], f.Key), same)))
                return $"{f.DisplayName} {same} is taken.";
            return null;
        }

        static JsonObject Choice(Call c, Field f, string code) =>
            Of(c).Lists.GetValueOrDefault(f.List ?? "")?.FirstOrDefault(v => Same(Str(v, "Code"), code));

        /// <summary>The sent row checked field by field into the content to store; a disabled field keeps its stored value (a new row: its default). Throws the errors.</summary>
        static (JsonObject Content, JsonObject Names) Checked(Call c, Kind kind, JsonObject sent, JsonObject stored)
        {
            var (content, names, errors) = (new JsonObject(Json.Nodes), Obj(sent["AUTOCOMPLETECONTENT"]), new List<string>());
            foreach (var f in kind.Fields.Where(f => f.Formula == null))
            {
                var fixedValue = !f.Enabled && !f.AllowScanWithoutEntry;
                var sentValue = fixedValue ? stored == null ? Default(c, kind, f) : stored["CONTENT"]?[f.Key] : sent["CONTENT"]?[f.Key];
                if (Check(c, kind, f, sentValue, names, Str(sent, "ID"), out var value) is string error)
                    errors.Add(error);
                content[f.Key] = value;
            }
            return errors.Count > 0 ? throw new Refused(string.Join("\n", errors)) : (content, names);
        }

        /// <summary>The field's check on leaving it: its value against its field; a chosen value's Sets and the formulas rewrite the content sent.</summary>
        static object CheckField(Call c, JsonObject row, string code, bool item) => Run(() =>
        {
            var kind = KindOf(c, row, item);
            var f = kind.Fields.FirstOrDefault(x => x.Is(code)) ?? throw new Refused($"There is no field {code}.");
            var (content, names) = (Obj(row["CONTENT"]), Obj(row["AUTOCOMPLETECONTENT"]));
            if (Check(c, kind, f, content[f.Key], names, Str(row, "ID"), out var value) is string error)
                throw new Refused(error);
            content[f.Key] = value;
            if (f.Type == "A" && Choice(c, f, Text(value))?["Sets"] is JsonObject sets)
                foreach (var set in sets.Where(s => content.ContainsKey(s.Key)))
                    content[set.Key] = set.Value?.DeepClone();
            foreach (var computed in Formulas(c, kind, Obj(content), Str(row, "DOCUMENTID") ?? Str(row, "ID")).Where(v => content.ContainsKey(v.Key)).ToList())
                content[computed.Key] = computed.Value?.DeepClone();
            var reply = Obj(row);
            (reply["CONTENT"], reply["AUTOCOMPLETECONTENT"]) = (content, names);
            return new JsonObject { ["SUCCESS"] = true, [item ? "ITEM" : "PROCESS"] = reply };
        });

        [Method("WMS.CHECKPROCESSFIELDVALUE")]
        static object CheckDocumentField(Call c) => CheckField(c, c.Params["Process"] as JsonObject, c.Str("ProcessFieldCode"), false);

        [Method("WMS.CHECKITEMFIELDVALUE")]
        static object CheckPositionField(Call c) => CheckField(c, c.Params["Item"] as JsonObject, c.Str("ItemFieldCode"), true);

        /// <summary>The question asked before saving: the kind's SAVECONFIRM filled from the values about to be saved.</summary>
        static object SaveQuestion(Call c, JsonObject row, bool item) => Run(() =>
        {
            var kind = KindOf(c, row, item);
            return new { SUCCESS = true, SUCCESSMESSAGE = Fill(Str(kind.Props, "SAVECONFIRM"), kind, row) };
        });

        [Method("WMS.CHECKPROCESSSAVECONFIRM")]
        static object DocumentSaveQuestion(Call c) => SaveQuestion(c, c.Params["Process"] as JsonObject, false);

        [Method("WMS.CHECKITEMSAVECONFIRM")]
        static object PositionSaveQuestion(Call c) => SaveQuestion(c, c.Params["Item"] as JsonObject, true);

        /// <summary>Adds (ID empty or 0) or changes a document or a position after checking its fields, the rights and that its document may change.</summary>
        static object Save(Call c, JsonObject sent, bool item) => Run(() =>
        {
            var kind = KindOf(c, sent, item);
            var id = Str(sent, "ID");
            var stored = New(id) ? null : Rows(c, item).FirstOrDefault(r => Str(r, "ID") == id) ?? throw new Refused("It was deleted meanwhile.");
            var access = kind.Props["AccessParams"];
            if (!Truthy(access?[stored == null ? "CanAdd" : "CanEdit"]))
                throw new Refused(stored == null ? "You may not add these." : "You may not change these.");
            var document = item ? Doc(c, Str(sent, "DOCUMENTID")) ?? throw new Refused("The document was deleted meanwhile.") : stored;
            if (Truthy(document?["ISREADONLY"]) || Truthy(stored?["ISREADONLY"]))
                throw new Refused("The document is read-only.");
            var parent = Str(sent, "ParentItemId");
            if (item && stored == null && !Same(Str(kind.Props, "ParentItemType") ?? "", string.IsNullOrEmpty(parent) ? "" : Str(Pos(c, parent), "TYPE")))
                throw new Refused("The parent position is missing.");
            var (content, names) = Checked(c, kind, sent, stored);
            if (stored == null)
            {
                stored = new JsonObject(Json.Nodes)
                {
                    ["ID"] = Next(Rows(c, item).Select(r => Str(r, "ID"))), ["TYPE"] = item ? kind.ItemType : kind.TypeId, ["QRCODE"] = Str(sent, "QRCODE"),
                    ["ISREADONLY"] = false, ["TIMESTAMP"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"),
                };
                if (item)
                    (stored["DOCUMENTID"], stored["ParentItemId"]) = (Str(sent, "DOCUMENTID"), string.IsNullOrEmpty(parent) ? null : parent);
                Rows(c, item).Add(stored);
            }
            (stored["CONTENT"], stored["AUTOCOMPLETECONTENT"]) = (content, names);
            return new { SUCCESS = true, PRINTLABELS = Array.Empty<string>() };
        });

        [Method("WMS.SAVEDOCUMENT")]
        static object SaveDocument(Call c) => Save(c, c.Params["Process"] as JsonObject, false);

        [Method("WMS.SAVEDOCUMENTPOSITION")]
        static object SavePosition(Call c) => Save(c, c.Params["Item"] as JsonObject, true);

        /// <summary>Deletes a document with its positions, or a position with its children.</summary>
        static object Delete(Call c, JsonObject sent, bool item) => Run(() =>
        {
            var kind = KindOf(c, sent, item);
            var stored = Rows(c, item).FirstOrDefault(r => Str(r, "ID") == Str(sent, "ID")) ?? throw new Refused("It was deleted meanwhile.");
            if (!Truthy(kind.Props["AccessParams"]?["CanDelete"]))
                throw new Refused("You may not delete these.");
            if (Truthy(stored["ISREADONLY"]) || item && Truthy(Doc(c, Str(stored, "DOCUMENTID"))?["ISREADONLY"]))
                throw new Refused("The document is read-only.");
            var gone = new HashSet<string> { Str(stored, "ID") };
            Rows(c, item).Remove(stored);
            while (Of(c).Positions.RemoveAll(p => (item ? gone.Contains(Str(p, "ParentItemId")) : Str(p, "DOCUMENTID") == Str(stored, "ID")) && gone.Add(Str(p, "ID"))) > 0) { }
            return new { SUCCESS = true };
        });

        [Method("WMS.DELETEDOCUMENT")]
        static object DeleteDocument(Call c) => Delete(c, c.Params["Process"] as JsonObject, false);

        [Method("WMS.DELETEDOCUMENTPOSITION")]
        static object DeletePosition(Call c) => Delete(c, c.Params["Item"] as JsonObject, true);

        /// <summary>A multi-edit method's fields (FIELDSLISTFORMULTIEDITING) copied from each sent row onto the stored one; all are checked before any is stored.</summary>
        static object MultiSave(Call c, JsonArray sent, bool item) => Run(() =>
        {
            var code = c.Str("Code");
            var changes = (sent ?? new JsonArray()).OfType<JsonObject>().Select(row =>
            {
                var stored = Rows(c, item).FirstOrDefault(r => Str(r, "ID") == Str(row, "ID")) ?? throw new Refused("A row was deleted meanwhile.");
                var kind = KindOf(c, stored, item);
                var method = (kind.Props["Methods"] as JsonArray)?.FirstOrDefault(m => Same(Str(m, "Code"), code) && Truthy(m["AvailableInMultiEditing"]))
                    ?? throw new Refused($"There is no multi-edit {code}.");
                var codes = method["FIELDSLISTFORMULTIEDITING"]?.AsArray().Select(Text).ToList() ?? new();
                if (Truthy(stored["ISREADONLY"]) || item && Truthy(Doc(c, Str(stored, "DOCUMENTID"))?["ISREADONLY"]))
                    throw new Refused($"{Fill(Str(kind.Props, "TITLE"), kind, Row(c, kind, stored))} is read-only.");
                var merged = Obj(stored);
                foreach (var f in kind.Fields.Where(f => codes.Any(f.Is)))
                {
                    merged["CONTENT"][f.Key] = row["CONTENT"]?[f.Key]?.DeepClone();
                    merged["AUTOCOMPLETECONTENT"] ??= new JsonObject(Json.Nodes);
                    merged["AUTOCOMPLETECONTENT"][f.Key] = row["AUTOCOMPLETECONTENT"]?[f.Key]?.DeepClone();
                }
                return (stored, Checked(c, kind, merged, stored));
            }).ToList();
            foreach (var (stored, (content, names)) in changes)
                (stored["CONTENT"], stored["AUTOCOMPLETECONTENT"]) = (content, names);
            return new { SUCCESS = true, SUCCESSMESSAGE = $"Changed: {changes.Count}.", PRINTLABELS = Array.Empty<string>() };
        });

        [Method("WMS.MULTEDIT.PROCESSSAVE")]
        static object MultiSaveDocuments(Call c) => MultiSave(c, c.Params["Process"] as JsonArray, false);

        [Method("WMS.MULTEDIT.ITEMSAVE")]
        static object MultiSavePositions(Call c) => MultiSave(c, c.Params["Items"] as JsonArray, true);

        /// <summary>The values of the field's list that hold the text; MostSuitableValue is the one whose code or barcode it is, with its Sets.</summary>
        static object Complete(Call c, Kind kind, string code, string text) => Run(() =>
        {
            var f = kind.Fields.FirstOrDefault(x => x.Is(code)) ?? throw new Refused($"There is no field {code}.");
            var list = Of(c).Lists.GetValueOrDefault(f.List ?? "") ?? new();
            text = text?.Trim() ?? "";
            object value(JsonObject v) => v == null ? null : new { Code = Str(v, "Code"), Name = Str(v, "Name"), Barcode = Str(v, "Barcode") };
            var best = text == "" ? null : list.FirstOrDefault(v => Same(Str(v, "Barcode"), text) || Same(Str(v, "Code"), text));
            return new
            {
                SUCCESS = true,
                Values = list.Where(v => new[] { "Code", "Name", "Barcode" }.Any(k => Str(v, k)?.Contains(text, Nc) == true)).Select(value),
                MostSuitableValue = value(best), ContentToChange = best?["Sets"], AutoCompleteContentToChange = (object)null,
            };
        });

        [Method("WMS.CALLPROCESSAUTOCOMPLETE")]
        static object CompleteDocumentField(Call c) => Complete(c, KindOf(c, Str(c.Params["Process"], "TYPE")), c.Str("FieldCode"), c.Str("Value"));

        [Method("WMS.CALLITEMAUTOCOMPLETE")]
        static object CompletePositionField(Call c) => Run(() =>
            Complete(c, KindOf(c, Str(c.Params["Item"], "PROCESSTYPE"), Str(c.Params["Item"], "TYPE")), c.Str("FieldCode"), c.Str("Value")));

        [Method("WMS.CALLFILTERAUTOCOMPLETE")]
        static object CompleteFilterField(Call c) => Run(() =>
            Complete(c, KindOf(c, Str(c.Params["Process"], "TYPE"), Str(c.Params["Item"], "TYPE")), c.Str("FieldCode"), c.Str("Value")));
    }
}
