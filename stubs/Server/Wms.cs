// Stands in for the product's back-end: the warehouse methods (WMS.*) of WmsStandard: process types, documents, positions, their fields,
// the checks and confirmations on them, and autocomplete lists.
// The store is the section "wms" of data.wms.json (another area adds its own keys to Data and its own methods in a Wms.<area>.cs):
//   types: the process types as WMS.GETPROCESSTYPES sends them, to the apps in APPS (to all without it), with the Belralio properties
//     (ID, NAME, OPENTYPE, MENUGROUP, CELLARRULELIST, PROCESSPROPERTIES,
//     PROCESSITEMPROPERTIES {position type -> properties}). The properties of the documents and of each position type also hold what only
//     this server reads: TITLE and SAVECONFIRM (texts with {FIELD} places), COLORS [{FIELD, VALUE, COLOR}] (the first rule whose field,
//     in the content or the row, has the value gives the strip colour), LOADTITLE (shown with the loaded count), ChildOpeningType; each
//     field (ContentField) also LIST (its autocomplete list), FORMULA (arithmetic over {FIELD}, or {POSITIONTYPE.FIELD} for the sum over
//     the document's positions; worked out on every read), MIN, MAX, UNIQUE. A DEFAULTVALUE =TODAY, =NOW, =USER or =NEXT (the next number
//     after the highest stored) is worked out by WMS.GETACTUALCONTENTFIELDS.
//   documents: [{ID, TYPE, QRCODE, ISREADONLY, TIMESTAMP, CONTENT {field key -> value}, AUTOCOMPLETECONTENT {field key -> shown name}}];
//     a field's key is its FIELDALIAS, else its CODE, in upper case.
//   positions: the same with DOCUMENTID, and ParentItemId for a child position (its type's ParentItemType is the parent's type).
//   lists: {name -> [{Code, Name, Barcode, Sets {field key -> value}, Refuse}]}: Sets are what choosing the value writes into other
//     fields; a value with Refuse is listed but refused with that message.
//   barPrefixes: [{PREFIX, INCLPREF}]; pageSize: the rows of one page.
// Rows are sent with what is worked out from them (Row): KEYVALUE (the ID), TITLE, DESCRIPTION (HTML of the VISIBLEINDESCRIPTION fields) or
// DESCRIPTIONINGRID (DescriptionFormat 1), STRIPHEXCOLOR, NeedSaveConfirmation, PROCESSMETHODS/ITEMMETHODS, and for positions PROCESSTYPE,
// HasChildren and ChildOpeningType. Lists page by TIMESTAMP, newest first. Scanning (WMS.DOCUMENTSCANQR, WMS.POSITIONSCANCODE), methods,
// attachments, printing and sync go in Wms.<area>.cs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    public static partial class Wms
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const StringComparison Nc = StringComparison.OrdinalIgnoreCase;

        public sealed class Data
        {
            public int PageSize { get; set; } = 10;
            public List<JsonObject> Types { get; set; } = new();
            public List<JsonObject> Documents { get; set; } = new();
            public List<JsonObject> Positions { get; set; } = new();
            public Dictionary<string, List<JsonObject>> Lists { get; set; } = new();
            public JsonArray BarPrefixes { get; set; } = new();
        }

        public sealed class Field
        {
            public string Code { get; set; }
            public string FieldAlias { get; set; }
            public string DisplayName { get; set; }
            public string Type { get; set; }
            public bool Required { get; set; }
            public bool Enabled { get; set; }
            public bool AllowScanWithoutEntry { get; set; }
            public bool VisibleInDescription { get; set; }
            public int Length { get; set; }
            public int Precision { get; set; }
            public int ColIndex { get; set; }
            public int RowIndex { get; set; }
            public int DateTimeFormat { get; set; }
            public JsonNode DefaultValue { get; set; }
            public Dictionary<string, string> MultiSelectionContent { get; set; }
            public string List { get; set; }
            public string Formula { get; set; }
            public decimal? Min { get; set; }
            public decimal? Max { get; set; }
            public bool Unique { get; set; }
            public string Key => (string.IsNullOrEmpty(FieldAlias) ? Code : FieldAlias).ToUpperInvariant();
            public bool Is(string code) => string.Equals(Key, code, Nc) || string.Equals(Code, code, Nc);
        }

        /// <summary>The documents of a process type (ItemType null) or its positions of one type: the properties and fields they follow.</summary>
        public sealed record Kind(JsonObject Type, JsonObject Props, string ItemType, List<Field> Fields)
        {
            public string TypeId => Str(Type, "ID");
            public bool IsItem => ItemType != null;
        }

        /// <summary>A refusal the app shows: SUCCESS false with the message.</summary>
        public sealed class Refused(string message) : Exception(message);

        public static Data Of(Call c) => c.Store.Section<Data>("wms");

        public static object Run(Func<object> method)
        {
            try { return method(); }
            catch (Refused e) { return new { SUCCESS = false, ERRORMESSAGE = e.Message }; }
        }

        public static Kind KindOf(Call c, string type, string itemType = null)
        {
            var t = Of(c).Types.FirstOrDefault(x => Same(Str(x, "ID"), type)) ?? throw new Refused($"There is no process type {type}.");
            var props = (string.IsNullOrEmpty(itemType) ? t["PROCESSPROPERTIES"] : t["PROCESSITEMPROPERTIES"]?[itemType]) as JsonObject
                ?? throw new Refused($"{Str(t, "NAME")} has no positions {itemType}.");
            return new Kind(t, props, string.IsNullOrEmpty(itemType) ? null : itemType, props["Fields"]?.Deserialize<List<Field>>(Json.Read) ?? new());
        }

        /// <summary>The kind of a sent or stored document, or of a position (whose process type comes from its document).</summary>
        public static Kind KindOf(Call c, JsonObject row, bool item) =>
            item ? KindOf(c, Str(Doc(c, Str(row, "DOCUMENTID")), "TYPE") ?? Str(row, "PROCESSTYPE"), Str(row, "TYPE") ?? "") : KindOf(c, Str(row, "TYPE"));

        public static JsonObject Doc(Call c, string id) => Of(c).Documents.FirstOrDefault(d => Str(d, "ID") == id);

        public static JsonObject Pos(Call c, string id) => Of(c).Positions.FirstOrDefault(p => Str(p, "ID") == id);

        public static List<JsonObject> Rows(Call c, bool item) => item ? Of(c).Positions : Of(c).Documents;

        /// <summary>The stored row of a sent one.</summary>
        static JsonObject Stored(Call c, JsonObject sent, bool item) =>
            Rows(c, item).FirstOrDefault(r => Str(r, "ID") == Str(sent, "ID")) ?? throw new Refused("It was deleted meanwhile.");

        /// <summary>Whether the stored row or its document is read-only.</summary>
        static bool Locked(Call c, JsonObject row, bool item) => Truthy(row["ISREADONLY"]) || item && Truthy(Doc(c, Str(row, "DOCUMENTID"))?["ISREADONLY"]);

        public static string Str(JsonNode node, string key) => node is JsonObject o && o[key] is JsonNode v ? Text(v) : null;

        public static string Text(JsonNode v) => v is JsonValue ? v.ToString() : v?.ToJsonString();

        public static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), Nc);

        static bool New(string id) => string.IsNullOrEmpty(id) || id == "0";

        static DateTime Stamp(JsonNode row) => DateTime.Parse(Str(row, "TIMESTAMP"), Inv);

        static decimal Num(JsonNode v) => decimal.TryParse(Text(v)?.Replace(',', '.'), NumberStyles.Number, Inv, out var n) ? n : 0;

        static JsonObject Obj(JsonNode node) => node?.DeepClone() as JsonObject ?? new JsonObject(Json.Nodes);

        [Method("WMS.GETPROCESSTYPES")]
        static object ProcessTypes(Call c) => new
        {
            SUCCESS = true, PROCESSTYPES = Of(c).Types.Where(t => t["APPS"] is not JsonArray apps || apps.Any(a => Same((string)a, c.Str("ApplicationId")))), HUBBERPROPERTIES = Events.Properties(c), BARPREFIXES = Of(c).BarPrefixes,
        };

        [Method("WMS.GETPROCESSPOSITIONTYPES")]
        static object PositionTypes(Call c) => Run(() => new
        {
            SUCCESS = true,
            PROCESSITEMTYPES = (KindOf(c, c.Str("ProcessType")).Type["PROCESSITEMPROPERTIES"] as JsonObject ?? new JsonObject())
                .Select(p => new { ID = p.Key, NAME = Str(p.Value, "Name"), TABIMAGE = Str(p.Value, "TabImage") }),
        });

        /// <summary>A stored row as the app gets it: its formulas worked out and what is shown of it.</summary>
        public static JsonObject Row(Call c, Kind kind, JsonObject stored)
        {
            var row = Obj(stored);
            var content = row["CONTENT"] = Formulas(c, kind, Obj(stored["CONTENT"]), Str(stored, "ID"));
            foreach (var f in kind.Fields.Where(f => f.Type == "N" && content[f.Key] != null))
                content[f.Key] = Scaled(Num(content[f.Key]), f.Precision);
            var props = kind.Props;
            var shown = kind.Fields.Where(f => f.VisibleInDescription).Select(f => (f, Text: Shown(f, row))).Where(s => !string.IsNullOrEmpty(s.Text)).ToList();
            (row["KEYVALUE"], row["IsSync"]) = (Str(row, "ID"), true);
            row["TITLE"] = Fill(Str(props, "TITLE"), kind, row) ?? Str(kind.Type, "NAME");
            if (Num(props["DescriptionFormat"]) == 1)
                row["DESCRIPTIONINGRID"] = new JsonArray(shown.Select(s => (JsonNode)new JsonObject
                {
                    ["Text"] = $"<b>{s.f.DisplayName}</b> {s.Text}", ["ColumnIndex"] = s.f.ColIndex, ["RowIndex"] = s.f.RowIndex,
                }).ToArray());
            else
                row["DESCRIPTION"] = string.Join("<br>", shown.Select(s => $"<b>{s.f.DisplayName}</b> {s.Text}"));
            row["STRIPHEXCOLOR"] = Str((props["COLORS"] as JsonArray)?.FirstOrDefault(r => Same(Str(content, Str(r, "FIELD")) ?? Str(row, Str(r, "FIELD")), Str(r, "VALUE"))), "COLOR");
            row["NeedSaveConfirmation"] = props["SAVECONFIRM"] != null;
            row[kind.IsItem ? "ITEMMETHODS" : "PROCESSMETHODS"] = props["Methods"]?.DeepClone();
            if (kind.IsItem)
            {
                row["PROCESSTYPE"] = kind.TypeId;
                row["HasChildren"] = (kind.Type["PROCESSITEMPROPERTIES"] as JsonObject).Any(p => Same(Str(p.Value, "ParentItemType"), kind.ItemType));
                row["ChildOpeningType"] = Str(props, "ChildOpeningType");
            }
            return row;
        }

        /// <summary>The field's value as a person reads it: the name of a chosen value, dates as dates.</summary>
        static string Shown(Field f, JsonObject row)
        {
            var value = row["CONTENT"]?[f.Key];
            return f.Type switch
            {
                "A" => Str(row["AUTOCOMPLETECONTENT"], f.Key) ?? Text(value),
                "C" => value == null ? null : Truthy(value) ? "yes" : "no",
                "D" => DateTime.TryParse(Text(value), Inv, out var d) && d.Year > 1 ? d.ToString(f.DateTimeFormat == 0 ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm", Inv) : null,
                "M" => value is JsonArray ids ? string.Join(", ", ids.Select(i => f.MultiSelectionContent?.GetValueOrDefault(Text(i)) ?? Text(i))) : null,
                _ => Text(value),
            };
        }

        static bool Truthy(JsonNode v) => Same(Text(v), "true") || Num(v) > 0;

        static string Fill(string text, Kind kind, JsonObject row) => text == null ? null : Regex.Replace(text, @"\{(\w+)\}",
            m => kind.Fields.FirstOrDefault(f => f.Is(m.Groups[1].Value)) is Field f ? Shown(f, row) : Str(row, m.Groups[1].Value));

        /// <summary>Works out the FORMULA fields of the content; {TYPE.FIELD} sums the field over the document's positions of that type.</summary>
        static JsonObject Formulas(Call c, Kind kind, JsonObject content, string id)
        {
            foreach (var f in kind.Fields.Where(f => f.Formula != null))
            {
                var expression = Regex.Replace(f.Formula, @"\{(\w+)(?:\.(\w+))?\}", m => (m.Groups[2].Success
                    ? Of(c).Positions.Where(p => Str(p, "DOCUMENTID") == id && Same(Str(p, "TYPE"), m.Groups[1].Value))
                        .Sum(p => Num(Formulas(c, KindOf(c, kind.TypeId, m.Groups[1].Value), Obj(p["CONTENT"]), Str(p, "ID"))[m.Groups[2].Value]))
                    : Num(content[m.Groups[1].Value])).ToString(Inv));
                content[f.Key] = Scaled(Convert.ToDecimal(new DataTable().Compute(expression, null), Inv), f.Precision);
            }
            return content;
        }

        /// <summary>Rounded to the precision and written with that many decimals (the app reads 5 as a whole number, 5.00 as a fraction).</summary>
        static JsonNode Scaled(decimal n, int precision) => JsonValue.Create(decimal.Parse(decimal.Round(n, precision).ToString("F" + precision, Inv), Inv));

        /// <summary>One page of rows (Direction 1: older than SearchDateTime, 0: newer), or the one row asked by id, after search and filter; the
        /// rows left to load are those older than the last page this session got of the list (section wmsPaging).</summary>
        public static object Page(Call c, Kind kind, IEnumerable<JsonObject> stored, JsonObject p, string id, string query)
        {
            var rows = stored.Where(r => id == null || Str(r, "ID") == id).Select(r => Row(c, kind, r))
                .Where(r => string.IsNullOrWhiteSpace(query) || Str(r, "QRCODE")?.Contains(query.Trim(), Nc) == true
                    || kind.Fields.Any(f => Shown(f, r)?.Contains(query.Trim(), Nc) == true))
                .Where(r => (p["AdditionalFilter"] as JsonObject ?? new JsonObject()).All(f => Passes(r["CONTENT"]?[f.Key.ToUpperInvariant()], f.Value)))
                .OrderByDescending(Stamp).ToList();
            var at = p["SearchDateTime"]?.Deserialize<DateTime>(Json.Read) ?? DateTime.Now;
            var older = Num(p["Direction"]) == 1;
            var page = id != null ? rows : older ? rows.Where(r => Stamp(r) < at).Take(Of(c).PageSize).ToList() : rows.Where(r => Stamp(r) > at).ToList();
            var list = Obj(p);
            list.Remove("SearchDateTime");
            list.Remove("Direction");
            var (loaded, key) = (c.Store.Section<Dictionary<string, DateTime>>("wmsPaging"), c.Ticket + list.ToJsonString());
            if (id == null && older)
                loaded[key] = page.Count > 0 ? Stamp(page[^1]) : at;
            var remain = id != null ? 0 : rows.Count(r => Stamp(r) < loaded.GetValueOrDefault(key, at));
            var count = kind.IsItem ? "POSQT" : "PROCQT";
            return new JsonObject
            {
                ["SUCCESS"] = true, ["COLLECTION"] = new JsonArray(page.ToArray()), ["HASMOREDATA"] = remain > 0, [count] = rows.Count,
                ["RM" + count] = remain, ["SHOWLOAD"] = Str(kind.Props, "LOADTITLE") != null, ["LOADTITLE"] = Str(kind.Props, "LOADTITLE"),
            };
        }

        /// <summary>The filter's comparison (More, Less, Equally, NotEqual, Contains, Between) on numbers, dates (a date alone: its day) or text.</summary>
        static bool Passes(JsonNode value, JsonNode filter)
        {
            var (a, x, y) = (Text(value), Text(filter?["FirstValue"]), Text(filter?["SecondValue"]));
            int Compare(string u, string v) =>
                decimal.TryParse(u, NumberStyles.Number, Inv, out var m) && decimal.TryParse(v, NumberStyles.Number, Inv, out var n) ? m.CompareTo(n)
                : DateTime.TryParse(u, Inv, out var d) && DateTime.TryParse(v, Inv, out var e) ? (e.TimeOfDay == TimeSpan.Zero ? d.Date : d).CompareTo(e)
                : string.Compare(u, v, Nc);
            return Num(filter?["ComparisonType"]) switch
            {
                1 => Compare(a, x) > 0,
                2 => Compare(a, x) < 0,
                3 => Compare(a, x) == 0,
                4 => Compare(a, x) != 0,
                5 => a?.Contains(x ?? "", Nc) == true,
                6 => Compare(a, x) >= 0 && Compare(a, y) <= 0,
                _ => true,
            };
        }

        [Method("WMS.GETDOCUMENTSLIST")]
        static object Documents(Call c) => Run(() =>
        {
            var p = c.Params["Parameters"] as JsonObject ?? new JsonObject();
            var kind = KindOf(c, Str(p, "ProcessTypeCode"));
            return Page(c, kind, Of(c).Documents.Where(d => Same(Str(d, "TYPE"), kind.TypeId)), p, Str(p, "DocumentId"), Str(p, "Query"));
        });

        [Method("WMS.GETDOCUMENTPOSITIONS")]
        static object Positions(Call c) => Run(() =>
        {
            var p = c.Params["Parameters"] as JsonObject ?? new JsonObject();
            var kind = KindOf(c, Str(p, "ProcessTypeCode"), Str(p, "ProcessPositionTypeCode"));
            var parent = Str(p, "ParentItemId");
            return Page(c, kind, Of(c).Positions.Where(i => Str(i, "DOCUMENTID") == Str(p, "DocumentId") && Same(Str(i, "TYPE"), kind.ItemType)
                && (string.IsNullOrEmpty(parent) ? string.IsNullOrEmpty(Str(i, "ParentItemId")) : Str(i, "ParentItemId") == parent)),
                p, Str(p, "ItemId"), Str(p, "SearchQuery"));
        });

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
                Added(c, stored, item);
            }
            (stored["CONTENT"], stored["AUTOCOMPLETECONTENT"]) = (content, names);
            return new { SUCCESS = true };
        });

        [Method("WMS.SAVEDOCUMENT")]
        static object SaveDocument(Call c) => Save(c, c.Params["Process"] as JsonObject, false);

        [Method("WMS.SAVEDOCUMENTPOSITION")]
        static object SavePosition(Call c) => Save(c, c.Params["Item"] as JsonObject, true);

        /// <summary>Deletes a document with its positions, or a position with its children.</summary>
        static object Delete(Call c, JsonObject sent, bool item) => Run(() =>
        {
            var kind = KindOf(c, sent, item);
            var stored = Stored(c, sent, item);
            if (!Truthy(kind.Props["AccessParams"]?["CanDelete"]))
                throw new Refused("You may not delete these.");
            if (Locked(c, stored, item))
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
                var stored = Stored(c, row, item);
                var kind = KindOf(c, stored, item);
                var method = (kind.Props["Methods"] as JsonArray)?.FirstOrDefault(m => Same(Str(m, "Code"), code) && Truthy(m["AvailableInMultiEditing"]))
                    ?? throw new Refused($"There is no multi-edit {code}.");
                var codes = method["FIELDSLISTFORMULTIEDITING"]?.AsArray().Select(Text).ToList() ?? new();
                if (Locked(c, stored, item))
                    throw new Refused($"{Str(Row(c, kind, stored), "TITLE")} is read-only.");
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
            return new { SUCCESS = true, SUCCESSMESSAGE = $"Changed: {changes.Count}." };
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
