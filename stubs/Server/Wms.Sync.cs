// Stands in for the back-end's side of WmsStandard's pushes and scanner settings: a document or position added by one user is pushed to
// the others' apps (SignalR, app BELRALIO as WmsStandard subscribes) as NewProcessAdded<TYPE> / NewItemAdded<TYPE><DOCUMENTID> with its
// TIMESTAMP; WMS.GETINTENTACTIONSETTINGS lists the scanner intents of the section "wmsIntents" of data.wms-sync.json [{ACTION, STRINGEXTRA}].
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Server
{
    public static partial class Wms
    {
        static void Added(Call c, JsonObject row, bool item)
        {
            var (type, name) = item ? (Str(Doc(c, Str(row, "DOCUMENTID")), "TYPE") + Str(row, "DOCUMENTID"), "NewItemAdded") : (Str(row, "TYPE"), "NewProcessAdded");
            foreach (var user in c.Store.Users)
                c.Host.Hub.Push(user.Id, $"{c.User.Name} added {Str(row, "ID")}", name + type, new { TIMESTAMP = Str(row, "TIMESTAMP") }, null, "BELRALIO", c.Ticket);
        }

        [Method("WMS.GETINTENTACTIONSETTINGS")]
        static object IntentSettings(Call c) => new { SUCCESS = true, INTENTSETTINGS = c.Store.Section<List<JsonObject>>("wmsIntents") };
    }
}
