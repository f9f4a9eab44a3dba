// Stands in for the product's back-end: its data. data.json and each area's data.<area>.json seed named sections, each read once into the type its area asks for
// and changed there by the calls (a section missing from data.json starts empty); files/ seeds the stored files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;

namespace Server
{
    public sealed class Store
    {
        readonly Dictionary<string, object> _sections = new();
        int _ids;

        public Store()
        {
            var assembly = typeof(Store).Assembly;
            foreach (var name in assembly.GetManifestResourceNames())
            {
                using var stream = assembly.GetManifestResourceStream(name);
                using var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                if (name.StartsWith("data") && name.EndsWith(".json"))
                    foreach (var section in JsonNode.Parse(bytes.ToArray(), Json.Nodes).AsObject().ToList())
                        Data[section.Key] = section.Value?.DeepClone();
                else
                    Files[name] = bytes.ToArray();
            }
        }

        public JsonObject Data { get; } = new();

        /// <summary>Session tickets.</summary>
        public ConcurrentDictionary<string, Session> Sessions { get; } = new();

        /// <summary>Stored files by stored name, for /files and /content.</summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new();

        /// <summary>Every server method call received.</summary>
        public List<Request> Requests { get; } = new();

        public List<User> Users => Section<List<User>>("users");

        /// <summary>The section as T: read from data.json on first use, then kept (and changed) as that object.</summary>
        public T Section<T>(string name) where T : new()
        {
            lock (_sections)
            {
                if (!_sections.TryGetValue(name, out var section))
                    _sections[name] = section = Data[name] is JsonNode node ? node.Deserialize<T>(Json.Read) : new T();
                return (T)section;
            }
        }

        public User UserByLogin(string login) => Users.FirstOrDefault(u => string.Equals(u.Login, login?.Trim(), StringComparison.OrdinalIgnoreCase));

        public Session SessionOf(string ticket) => ticket != null && Sessions.TryGetValue(ticket, out var session) ? session : null;

        public Session SignIn(User user, string appId, string ticket = null)
        {
            var session = new Session(ticket ?? NewKey(), user, appId);
            return Sessions[session.Ticket] = session;
        }

        public string NextId() => Interlocked.Increment(ref _ids).ToString();

        /// <summary>Stores the content under a new name with the file's extension and returns that name.</summary>
        public string AddFile(string fileName, byte[] content)
        {
            var name = "tmp_" + NextId() + Path.GetExtension(fileName);
            Files[name] = content;
            return name;
        }

        public static string NewKey() => Guid.NewGuid().ToString("N");
    }

    public sealed class User
    {
        public string Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Photo { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }

        /// <summary>The mobile ID operator (EUSign Operators value) of the user's phone; none: no mobile ID.</summary>
        public int? MobileOperator { get; set; }

        /// <summary>Seconds between location reports; 0: not tracked.</summary>
        public int Tracking { get; set; }

        /// <summary>Fields that other areas read.</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement> More { get; set; }

        /// <summary>The same phone number, whatever separators either is written with.</summary>
        public bool HasPhone(string phone) => digits(phone) != "" && digits(phone) == digits(Phone);

        static string digits(string text) => new((text ?? "").Where(char.IsDigit).ToArray());
    }

    public sealed record Session(string Ticket, User User, string AppId);

    public sealed record Request(string Method, string Params, string Ticket, string Language);
}
