// Stands in for the product's back-end: SmartManager's analytics and rights delegation (data.sm-analytics.json). smAnalytics: each OWNER's
// analytics, filed in one of their case folders (FOLDERID), a chart of TYPE over the tasks the acting user works on or gave (smTasks),
// one element per value of BY (STATUS or PERFORMERID) with the task ids as KEYS, and per element a DETAILVIEW by DETAIL when given.
// smDelegations: FROM lets TO act on their behalf from DATEFROM to DATETO; DELEGATEFROMUSER makes the session act as FROM.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    static class SmartManagerAnalytics
    {
        static readonly Dictionary<string, string> Statuses = new() { [""] = "Planned", ["*"] = "In work", ["?"] = "Project", ["+"] = "Done", ["-"] = "Rejected" };

        static string S(JsonNode n, string key) => n?[key] is JsonValue v ? v.ToString() : null;
        static DateTime D(JsonNode n, string key) => DateTime.TryParse(S(n, key), out var d) ? d : DateTime.MinValue;
        static List<JsonObject> Delegations(Call c) => c.Store.Section<List<JsonObject>>("smDelegations");
        static Dictionary<string, string> Acting(Call c) => c.Store.Section<Dictionary<string, string>>("smActingFor");
        static User U(Call c, string id) => c.Store.Users.FirstOrDefault(u => u.Id == id);

        /// <summary>The signed-in user, also while the session acts on someone's behalf.</summary>
        static string Real(Call c) => Acting(c).GetValueOrDefault(c.Ticket) ?? c.User.Id;

        static IEnumerable<JsonObject> From(Call c, string to) => Delegations(c)
            .Where(d => S(d, "TO") == to && D(d, "DATEFROM").Date <= DateTime.Today && DateTime.Today <= D(d, "DATETO"));

        [Method("MOB_ANALYTICS.GET_ANALYTICS")]
        static object GetAnalytics(Call c) => new
        {
            FOLDERS = c.Store.Section<List<JsonObject>>("smCaseFolders").Where(f => S(f, "OWNER") == c.User.Id).Select(f => new { ID = S(f, "FOLDERID"), NAME = S(f, "NAME") }),
            ANALYTICS = c.Store.Section<List<JsonObject>>("smAnalytics").Where(a => S(a, "OWNER") == c.User.Id)
                .Select(a => new { ID = S(a, "ID"), NAME = S(a, "NAME"), FOLDERID = int.TryParse(S(a, "FOLDERID"), out var f) ? f : 0, FILTERDIALOG = S(a, "FILTERDIALOG") }),
        };

        [Method("MOB_ANALYTICS.GET_ANALYTIC")]
        static object GetAnalytic(Call c)
        {
            var a = c.Store.Section<List<JsonObject>>("smAnalytics").FirstOrDefault(x => S(x, "ID") == c.Str("id") && S(x, "OWNER") == c.User.Id);
            if (a == null)
                return null;
            var me = c.User.Id;
            var tasks = c.Store.Section<List<JsonObject>>("smTasks").Where(t => S(t, "PERFORMERID") == me || S(t, "ADDEDID") == me).ToList();
            return new { ID = S(a, "ID"), NAME = S(a, "NAME"), RESULT = S(a, "RESULT"), VIEW = Chart(c, a, S(a, "NAME"), S(a, "BY"), tasks, S(a, "DETAIL")) };
        }

        static object Chart(Call c, JsonObject a, string name, string by, List<JsonObject> tasks, string detail)
        {
            var colors = (a["COLORS"] as JsonArray)?.Select(x => x.ToString()).ToList();
            var groups = tasks.GroupBy(t => S(t, by) ?? "").OrderBy(g => g.Key).ToList();
            return new
            {
                DESCRIPTION = new { TYPE = S(a, "TYPE"), NAME = name },
                ELEMENTS = groups.Select((g, i) =>
                {
                    var label = by == "STATUS" ? Statuses.GetValueOrDefault(g.Key, g.Key) : U(c, g.Key)?.Name ?? g.Key;
                    return new
                    {
                        NAME = label, VALUE = g.Count(), COLOR = colors?[i % colors.Count], KEYS = g.Select(t => (int)t["ID"]),
                        DETAILVIEW = detail == null ? null : Chart(c, a, name + ": " + label, detail, g.ToList(), null),
                    };
                }),
            };
        }

        [Method("GETDELEGATEDUSERS")]
        static object GetDelegatedUsers(Call c)
        {
            var from = From(c, Real(c)).Select(d => S(d, "FROM")).Distinct().ToList();
            return from.Count == 0 ? [] : from.Prepend(Real(c)).Select(id => new { USERID = id, USERNAME = U(c, id)?.Name }).ToList();
        }

        [Method("DELEGATEFROMUSER")]
        static object DelegateFromUser(Call c)
        {
            var real = Real(c);
            var id = c.Str("userID");
            if (id != real && !From(c, real).Any(d => S(d, "FROM") == id) || U(c, id) == null)
                return new { SUCCESS = false, ERRORMESSAGE = "This user has not delegated their rights to you." };
            c.Store.Sessions[c.Ticket] = c.Session with { User = U(c, id) };
            if (id == real)
                Acting(c).Remove(c.Ticket);
            else
                Acting(c)[c.Ticket] = real;
            return new { SUCCESS = true };
        }

        [Method("ADDDELEGATEUSER")]
        static object AddDelegateUser(Call c)
        {
            var real = Real(c);
            var to = c.Str("userID");
            DateTime.TryParse(c.Str("dateFrom"), out var from);
            DateTime.TryParse(c.Str("dateTo"), out var till);
            if (U(c, to) == null || to == real || till < from)
                return new { SUCCESS = false, ERRORMESSAGE = "Choose another user and an end date after the start." };
            Delegations(c).RemoveAll(d => S(d, "FROM") == real && S(d, "TO") == to);
            Delegations(c).Add(new JsonObject { ["FROM"] = real, ["TO"] = to, ["DATEFROM"] = from.ToString("s"), ["DATETO"] = till.ToString("s") });
            return new { SUCCESS = true };
        }
    }
}
