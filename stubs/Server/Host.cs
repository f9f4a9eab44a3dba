// Stands in for the product's back-end: the host. One POST endpoint takes {"method", "params", "ticket"} and runs the handler that a
// [Method] attribute names anywhere in this assembly (one file per area); a [Routes] method maps an area's own endpoints.
// The files, content, upload, widget and signalr addresses are found under any path the app's URL setting has.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>Marks a static handler object M(Call) of a server method.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MethodAttribute(string name) : Attribute
    {
        public string Name { get; } = name;

        /// <summary>Answered without a valid ticket.</summary>
        public bool Anonymous { get; init; }
    }

    /// <summary>Marks a static void M(IEndpointRouteBuilder, ServerHost) that maps endpoints of its own.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RoutesAttribute : Attribute { }

    /// <summary>A refused call: the client gets the status code and the message.</summary>
    public sealed class CallException(int status, string message) : Exception(message)
    {
        public int Status { get; } = status;
    }

    /// <summary>One server method call as a handler sees it.</summary>
    public sealed class Call(ServerHost host, JsonNode parameters, string ticket, string language)
    {
        public ServerHost Host => host;
        public Store Store => host.Store;
        public JsonObject Params => parameters as JsonObject;
        public string Ticket => ticket;
        public string Language => language;
        public Session Session => Store.SessionOf(ticket);
        public User User => Session?.User;

        public string Str(string name) => Params?[name] is JsonValue value ? value.ToString() : null;

        public T Get<T>(string name) => Params?[name] is JsonNode node ? node.Deserialize<T>(Json.Read) : default;
    }

    public static class Json
    {
        public static readonly JsonNodeOptions Nodes = new() { PropertyNameCaseInsensitive = true };
        public static readonly JsonSerializerOptions Read = new(JsonSerializerDefaults.Web);
        public static readonly JsonSerializerOptions Write = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Text(object value) => JsonSerializer.Serialize(value, Write);

        public static IResult Reply(object value, int status = 200) => Results.Text(Text(value), "application/json", Encoding.UTF8, status);

        public static async Task<JsonObject> Body(HttpContext http)
        {
            try { return await JsonNode.ParseAsync(http.Request.Body, Nodes) as JsonObject; }
            catch (JsonException) { return null; }
        }
    }

    public sealed class ServerHost : IDisposable
    {
        static readonly Regex Marker = new("/(files|content|upload|widget|signalr|standin|depositsign)(/|$)", RegexOptions.IgnoreCase);
        static readonly MethodInfo[] All = typeof(ServerHost).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).ToArray();
        static readonly Dictionary<string, (Func<Call, object> Run, bool Anonymous)> Methods = All
            .SelectMany(m => m.GetCustomAttributes<MethodAttribute>().Select(a => (a.Name, Run: m.CreateDelegate<Func<Call, object>>(), a.Anonymous)))
            .ToDictionary(m => m.Name, m => (m.Run, m.Anonymous), StringComparer.OrdinalIgnoreCase);

        readonly WebApplication _app;

        ServerHost(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            _app = builder.Build();
            Store = new Store();
            Hub = new Hub(this);
            _app.Use((http, next) =>
            {
                var marker = Marker.Match(http.Request.Path.Value ?? "");
                if (marker.Success && marker.Index > 0)
                    http.Request.Path = http.Request.Path.Value.Substring(marker.Index);
                return next(http);
            });
            _app.UseRouting();
            foreach (var routes in All.Where(m => m.IsDefined(typeof(RoutesAttribute))))
                routes.Invoke(null, new object[] { _app, this });
            _app.MapPost("/{**path}", Rpc);
            _app.Start();
            BaseUrl = _app.Urls.First().TrimEnd('/');
        }

        /// <summary>http://127.0.0.1:PORT: the app's URL setting, and the base of the derived addresses.</summary>
        public string BaseUrl { get; }

        public Store Store { get; }

        public Hub Hub { get; }

        public CancellationToken Stopping => _app.Lifetime.ApplicationStopping;

        public static void Main(string[] args)
        {
            using var host = new ServerHost(args);
            Console.WriteLine("The back-end stand-in listens on " + host.BaseUrl);
            host._app.WaitForShutdown();
        }

        /// <summary>Starts a server on 127.0.0.1 and the port (0: a free one).</summary>
        public static ServerHost Start(int port = 0) => new(new[] { "--urls", "http://127.0.0.1:" + port });

        public void Dispose() => ((IDisposable)_app).Dispose();

        async Task Rpc(HttpContext http)
        {
            var body = await Json.Body(http);
            var name = body?["method"] is JsonValue method ? method.ToString() : null;
            int status;
            object reply;
            if (name == null || !Methods.TryGetValue(name, out var handler))
                (status, reply) = (404, "Unknown method " + name);
            else
            {
                var call = new Call(this, body["params"], body["ticket"] is JsonValue ticket ? ticket.ToString() : null, http.Request.Headers.AcceptLanguage.ToString());
                try
                {
                    lock (Store)
                    {
                        Store.Requests.Add(new Request(name, call.Params?.ToJsonString(), call.Ticket, call.Language));
                        if (!handler.Anonymous && call.Session == null)
                            throw new CallException(401, "The ticket is unknown or has expired.");
                        (status, reply) = (200, handler.Run(call));
                    }
                }
                catch (CallException e)
                {
                    (status, reply) = (e.Status, e.Message);
                }
            }
            Console.WriteLine($"[rpc] {name} {status}");
            await (status == 200 ? Json.Reply(reply) : Results.Text((string)reply, statusCode: status)).ExecuteAsync(http);
        }
    }
}
