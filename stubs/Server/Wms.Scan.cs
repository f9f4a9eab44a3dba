// Stands in for the product's back-end: what a scanned code does in a list of documents or of positions (WMS.DOCUMENTSCANQR,
// WMS.POSITIONSCANCODE), and the attachments of documents and positions (added, listed, photos read as text).
// A code is, in this order: the QRCODE, ID or unique number of a row of the list -> that row (PROCESSTOLOCATE / ITEMTOLOCATE; the
// content sent with it, an offline change being synced, is saved into the row), and a row
// that may change is also opened: its positions (OPENPOSITIONS / OPENCHILDPOS) where its type has them, else its form (SHOWEDITSCREEN);
// the barcode of a list value that a field of the rows takes -> the rows that hold it, a document also through its positions
// (PROCESSCOLLECTION / ITEMCOLLECTION); any other code, where rows may be added -> a new row that carries it as QRCODE and unique
// number, its other fields at their defaults (REREAD), and is pushed to the other users as any added row (Wms.Sync.cs).
// Attachments are kept with the core's (Core.cs, section "attachments"). A photo's text is what the image file carries as text
// (PNG tEXt chunks, JPEG comments); it is written into the row's field marked OCR and the photo is attached to the row.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Wms
    {
        static object Scan(Call c, Kind kind, List<JsonObject> rows, JsonObject document, JsonObject p) => Run(() =>
        {
            var (code, item) = (c.Str("ScannedQrCode")?.Trim(), kind.IsItem);
            if (string.IsNullOrEmpty(code))
                throw new Refused("The code is empty.");
            var unique = kind.Fields.Where(f => f.Unique && f.Type == "S").ToList();
            var found = rows.FirstOrDefault(r => Same(Str(r, "QRCODE"), code) || Same(Str(r, "ID"), code) || unique.Any(f => Same(Str(r["CONTENT"], f.Key), code)));
            if (found != null)
            {
                var sent = Obj(c.Params[item ? "Item" : "Process"]);
                if (Obj(sent["CONTENT"]).Count > 0 && !Locked(c, found, item))
                {
                    sent["ID"] = Str(found, "ID");
                    (found["CONTENT"], found["AUTOCOMPLETECONTENT"]) = Checked(c, kind, sent, found);
                }
                var row = Row(c, kind, found);
                var open = !Locked(c, found, item);
                var deeper = item ? Truthy(row["HasChildren"]) : (kind.Type["PROCESSITEMPROPERTIES"] as JsonObject)?.Any(t => string.IsNullOrEmpty(Str(t.Value, "ParentItemType"))) == true;
                return new JsonObject
                {
                    ["SUCCESS"] = true, [item ? "ITEMTOLOCATE" : "PROCESSTOLOCATE"] = row,
                    [item ? "OPENCHILDPOS" : "OPENPOSITIONS"] = open && deeper, ["SHOWEDITSCREEN"] = open && !deeper,
                };
            }
            var value = Of(c).Lists.SelectMany(l => l.Value.Where(v => Same(Str(v, "Barcode"), code)).Select(v => (List: l.Key, Code: Str(v, "Code"), Name: Str(v, "Name")))).ToList();
            if (value.Count > 0)
            {
                bool holds(Kind k, JsonObject r) => k.Fields.Any(f => value.Any(v => v.List == f.List && Same(Str(r["CONTENT"], f.Key), v.Code)));
                var held = rows.Where(r => holds(kind, r) || !item && Of(c).Positions.Any(i => Str(i, "DOCUMENTID") == Str(r, "ID") && holds(KindOf(c, kind.TypeId, Str(i, "TYPE")), i))).ToList();
                if (held.Count == 0)
                    throw new Refused($"Nothing here holds {value[0].Name}.");
                return new JsonObject { ["SUCCESS"] = true, [item ? "ITEMCOLLECTION" : "PROCESSCOLLECTION"] = (JsonObject)Page(c, kind, held, p, null, null) };
            }
            if (!Truthy(kind.Props["AccessParams"]?["CanAdd"]))
                throw new Refused($"Nothing here has the code {code}.");
            if (document != null && Locked(c, document, false))
                throw new Refused("The document is read-only.");
            var content = new JsonObject(Json.Nodes);
            foreach (var f in kind.Fields.Where(f => f.Formula == null && f.DefaultValue != null))
                content[f.Key] = Default(c, kind, f);
            foreach (var f in unique)
                content[f.Key] = code;
            var added = new JsonObject(Json.Nodes)
            {
                ["ID"] = Next(Rows(c, item).Select(r => Str(r, "ID"))), ["TYPE"] = kind.ItemType ?? kind.TypeId, ["QRCODE"] = code, ["ISREADONLY"] = false,
                ["TIMESTAMP"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"), ["CONTENT"] = content, ["AUTOCOMPLETECONTENT"] = new JsonObject(),
            };
            if (item)
                (added["DOCUMENTID"], added["ParentItemId"]) = (Str(document, "ID"), string.IsNullOrEmpty(Str(p, "ParentItemId")) ? null : Str(p, "ParentItemId"));
            Rows(c, item).Add(added);
            Added(c, added, item);
            return new JsonObject { ["SUCCESS"] = true, ["REREAD"] = true };
        });

        [Method("WMS.DOCUMENTSCANQR")]
        static object ScanDocument(Call c) => Run(() =>
        {
            var kind = KindOf(c, Str(c.Params["Process"], "TYPE"));
            return Scan(c, kind, Of(c).Documents.Where(d => Same(Str(d, "TYPE"), kind.TypeId)).ToList(), null,
                new JsonObject { ["ProcessTypeCode"] = kind.TypeId, ["Direction"] = 1 });
        });

        [Method("WMS.POSITIONSCANCODE")]
        static object ScanPosition(Call c) => Run(() =>
        {
            var (item, kind) = (c.Params["Item"], KindOf(c, c.Str("Type"), c.Str("ItemPositionTypeId")));
            var (document, parent) = (Doc(c, Str(item, "DOCUMENTID")) ?? throw new Refused("The document was deleted meanwhile."), Str(item, "ParentItemId") ?? "");
            return Scan(c, kind, Of(c).Positions.Where(p => Str(p, "DOCUMENTID") == Str(document, "ID") && Same(Str(p, "TYPE"), kind.ItemType)
                && (Str(p, "ParentItemId") ?? "") == parent).ToList(), document,
                new JsonObject { ["ProcessTypeCode"] = kind.TypeId, ["ProcessPositionTypeCode"] = kind.ItemType, ["DocumentId"] = Str(document, "ID"), ["ParentItemId"] = parent, ["Direction"] = 1 });
        });

        static List<Core.Attachment> Attachments(Call c) => c.Store.Section<List<Core.Attachment>>("attachments");

        static void Attach(Call c, string table, string key, string fileName, string stored, string type)
        {
            if (stored == null || !c.Store.Files.ContainsKey(stored))
                throw new Refused("The file did not arrive.");
            Attachments(c).Add(new Core.Attachment
            {
                Table = table, KeyValue = key, Ndor = Attachments(c).Count(a => a.Table == table && a.KeyValue == key) + 1,
                FileName = fileName ?? stored, StoredName = stored, Type = type, User = c.User?.Login, Added = DateTime.Now,
            });
        }

        /// <summary>A file added to the row, where its type's AccessParams has CanAddAttachment.</summary>
        static object AddAttachment(Call c, JsonObject sent, bool item) => Run(() =>
        {
            var row = Stored(c, sent, item);
            var kind = KindOf(c, row, item);
            if (!Truthy(kind.Props["AccessParams"]?["CanAddAttachment"]))
                throw new Refused("Files may not be attached here.");
            Attach(c, c.Str("Table") ?? Str(kind.Props, "SourceCode"), c.Str("KeyValue") ?? Str(row, "ID"), c.Str("FileName"), c.Str("FilePath"), c.Str("Type"));
            return new { SUCCESS = true };
        });

        [Method("WMS.PROCESS.ADDATTACHMENT")]
        static object AddDocumentAttachment(Call c) => AddAttachment(c, c.Params["Process"] as JsonObject, false);

        [Method("WMS.POSITION.ADDATTACHMENT")]
        static object AddPositionAttachment(Call c) => AddAttachment(c, c.Params["Item"] as JsonObject, true);

        [Method("WMS.GETATTACHMENTS")]
        static object ListAttachments(Call c) => Attachments(c).Where(a => a.Table == c.Str("TableName") && a.KeyValue == c.Str("KeyValue")).Select(a => new
        {
            NDOR = a.Ndor, FILENAME = a.FileName, USER = c.Store.UserByLogin(a.User)?.Name ?? a.User, DATETIMEADD = a.Added,
            ISMY = a.User != null && Same(a.User, c.User?.Login), FILEEXT = Path.GetExtension(a.FileName).TrimStart('.'),
        }).ToList();

        [Method("WMS.OCR.IMAGE.RECOGNIZETEXT")]
        static object Recognize(Call c) => Run(() =>
        {
            var item = !string.IsNullOrEmpty(c.Str("ItemId"));
            var row = Stored(c, new JsonObject { ["ID"] = c.Str(item ? "ItemId" : "ProcessId") }, item);
            var kind = KindOf(c, row, item);
            var field = (kind.Props["Fields"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(f => Truthy(f["OCR"]))?.Deserialize<Field>(Json.Read)
                ?? throw new Refused("No field here takes recognised text.");
            if (Locked(c, row, item))
                throw new Refused("The document is read-only.");
            var text = c.Str("UploadResult") is string stored && c.Store.Files.TryGetValue(stored, out var bytes) ? Recognized(bytes) : throw new Refused("The photo did not arrive.");
            if (text == "")
                throw new Refused("No text was found in the photo.");
            var content = Obj(row["CONTENT"]);
            content[field.Key] = field.Length > 0 && text.Length > field.Length ? text[..field.Length] : text;
            row["CONTENT"] = content;
            Attach(c, Str(kind.Props, "SourceCode"), Str(row, "ID"), c.Str("FileName"), c.Str("UploadResult"), "OCR");
            return new { SUCCESS = true };
        });

        /// <summary>The text an image file carries: its PNG tEXt chunks or JPEG comments.</summary>
        static string Recognized(byte[] b)
        {
            var texts = new List<string>();
            if (b.Length > 8 && Encoding.ASCII.GetString(b, 1, 3) == "PNG")
                for (var i = 8; i + 12 <= b.Length;)
                {
                    var n = BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(i));
                    if (Encoding.ASCII.GetString(b, i + 4, 4) == "tEXt")
                        texts.Add(Encoding.Latin1.GetString(b, i + 8, n).Split('\0').Last());
                    i += 12 + n;
                }
            else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
                for (var i = 2; i + 4 <= b.Length && b[i] == 0xFF && b[i + 1] != 0xDA; i += 2 + (b[i + 2] << 8 | b[i + 3]))
                    if (b[i + 1] == 0xFE)
                        texts.Add(Encoding.UTF8.GetString(b, i + 4, (b[i + 2] << 8 | b[i + 3]) - 2));
            return string.Join(" ", texts.Select(t => t.Trim())).Trim();
        }
    }
}
