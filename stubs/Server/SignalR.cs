// Stands in for the product's back-end: its classic SignalR 2 endpoint (<base>/signalr), as the client 2.4.2 speaks it: negotiate,
// connect/reconnect (long polling or server-sent events), start, send (hub MessageHub, method Subscribe(appId, ticket)), poll,
// abort, ping. Push sends ReceiveMessage(json) to every connection that a user subscribed; GET /standin/push?user=LOGIN&amp;message=M
// [&amp;action=A&amp;title=T&amp;more payload keys] pushes by hand, as the back-end's other events do.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;

namespace Server
{
    public sealed class Hub(ServerHost host)
    {
        static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(20);
        readonly ConcurrentDictionary<string, Connection> _connections = new();
        int _pushes;

        /// <summary>Sends {"MESSAGE": message, "PAYLOAD": {"ID", "ACTION", "TITLE", "PAYLOAD": payload}} to the user's connections
        /// (of the app only, when appId is given), but not to the connection that the ticket except subscribed.</summary>
        public void Push(string userId, string message, string action, object payload = null, string title = null, string appId = null, string except = null)
        {
            var json = Json.Text(new { MESSAGE = message, PAYLOAD = new { ID = Interlocked.Increment(ref _pushes), ACTION = action, TITLE = title, PAYLOAD = payload } });
            var invocation = Json.Text(new { H = "MessageHub", M = "ReceiveMessage", A = new[] { json } });
            foreach (var connection in Subscribers(userId, appId).Where(c => except == null || c.Ticket != except))
                connection.Add(invocation);
        }

        public IEnumerable<Connection> Subscribers(string userId, string appId = null) => _connections.Values
            .Where(c => c.UserId == userId && (appId == null || string.Equals(c.AppId, appId, StringComparison.OrdinalIgnoreCase))).ToList();

        [Routes]
        static void Map(IEndpointRouteBuilder app, ServerHost host)
        {
            app.MapMethods("/signalr/{operation}", new[] { "GET", "POST" }, host.Hub.handle);
            app.MapGet("/standin/push", (HttpContext http) =>
            {
                var query = http.Request.Query;
                User user;
                lock (host.Store)
                    user = host.Store.UserByLogin(query["user"]);
                if (user == null)
                    return Results.NotFound();
                var keys = new[] { "user", "message", "action", "title" };
                host.Hub.Push(user.Id, query["message"], query["action"], query.Where(q => !keys.Contains(q.Key)).ToDictionary(q => q.Key.ToUpper(), q => q.Value.ToString()), query["title"]);
                return Json.Reply(host.Hub.Subscribers(user.Id).Count());
            });
        }

        async Task handle(HttpContext http, string operation)
        {
            var query = http.Request.Query;
            if (operation == "negotiate")
            {
                var id = Store.NewKey();
                _connections[id] = new Connection();
                // Unlike an ASP.NET SignalR server, which hands out a protected connection token
                // and offers WebSockets where the host supports them, this stub returns the raw
                // connection id as the token and sets TryWebSockets to false. The 2.4.2 client
                // therefore falls back to server-sent events or long polling. The null
                // KeepAliveTimeout turns off the client's keep-alive checks, which the library's
                // default configuration keeps on.
                await Json.Reply(new
                {
                    Url = http.Request.PathBase + "/signalr", ConnectionToken = id, ConnectionId = id, KeepAliveTimeout = (double?)null, DisconnectTimeout = 30.0,
                    ConnectionTimeout = 110.0, TryWebSockets = false, ProtocolVersion = query["clientProtocol"].ToString(), TransportConnectTimeout = 5.0, LongPollDelay = 0.0,
                }).ExecuteAsync(http);
                return;
            }
            if (operation == "ping")
            {
                await Json.Reply(new { Response = "pong" }).ExecuteAsync(http);
                return;
            }
            if (!_connections.TryGetValue(query["connectionToken"].ToString(), out var connection))
            {
                http.Response.StatusCode = 400;
                return;
            }

            var longPolling = query["transport"] == "longPolling";
            long.TryParse(query["messageId"], out var cursor);
            using var ended = CancellationTokenSource.CreateLinkedTokenSource(http.RequestAborted, connection.Aborted.Token, host.Stopping);
            switch (operation)
            {
                case "start":
                    await Json.Reply(new { Response = "started" }).ExecuteAsync(http);
                    break;
                case "send":
                    using (var body = new StreamReader(http.Request.Body))
                        await Json.Reply(invoke(connection, JsonNode.Parse(QueryHelpers.ParseQuery(await body.ReadToEndAsync())["data"].ToString()))).ExecuteAsync(http);
                    break;
                case "abort":
                    _connections.TryRemove(query["connectionToken"].ToString(), out _);
                    connection.Aborted.Cancel();
                    break;
                case "connect" when longPolling:
                    await Json.Reply(new { C = "0", S = 1, M = Array.Empty<object>() }).ExecuteAsync(http);
                    break;
                case "poll" or "reconnect" when longPolling:
                    await Results.Text((await connection.Take(cursor, PollTimeout, ended.Token)).Text, "application/json").ExecuteAsync(http);
                    break;
                case "connect" or "reconnect" when query["transport"] == "serverSentEvents":
                    http.Response.ContentType = "text/event-stream";
                    http.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();
                    async Task send(string data)
                    {
                        await http.Response.WriteAsync("data: " + data + "\n\n");
                        await http.Response.Body.FlushAsync();
                    }
                    await send("initialized");
                    if (operation == "connect")
                        await send("{\"C\":\"0\",\"S\":1,\"M\":[]}");
                    while (!ended.IsCancellationRequested)
                    {
                        var (text, next) = await connection.Take(cursor, PollTimeout, ended.Token);
                        await send(next > cursor ? text : "{}");
                        cursor = next;
                    }
                    break;
                // The library also serves the webSockets and foreverFrame transports, but this
                // stub answers connect or reconnect over them, like any other unknown operation,
                // with 400.
                default:
                    http.Response.StatusCode = 400;
                    break;
            }
        }

        object invoke(Connection connection, JsonNode call)
        {
            var id = call?["I"]?.ToString();
            var arguments = call?["A"] as JsonArray;
            if (!string.Equals((string)call?["H"], "MessageHub", StringComparison.OrdinalIgnoreCase)
                || !string.Equals((string)call?["M"], "Subscribe", StringComparison.OrdinalIgnoreCase) || arguments?.Count != 2)
                return new { I = id, E = "MessageHub has no such method." };
            var session = host.Store.SessionOf((string)arguments[1]);
            if (session == null)
                return new { I = id, E = "The ticket is unknown or has expired." };
            connection.UserId = session.User.Id;
            connection.Ticket = session.Ticket;
            connection.AppId = (string)arguments[0];
            return new { I = id };
        }

        public sealed class Connection
        {
            readonly List<(long Id, string Json)> _messages = new();
            TaskCompletionSource _arrived = new(TaskCreationOptions.RunContinuationsAsynchronously);
            long _last;

            public string UserId { get; set; }
            public string Ticket { get; set; }
            public string AppId { get; set; }
            public CancellationTokenSource Aborted { get; } = new();

            public void Add(string invocation)
            {
                lock (_messages)
                {
                    _messages.Add((++_last, invocation));
                    _arrived.TrySetResult();
                }
            }

            /// <summary>The messages after the cursor as {"C", "M"}, waiting for one up to the timeout, and the new cursor.</summary>
            public async Task<(string Text, long Cursor)> Take(long cursor, TimeSpan timeout, CancellationToken cancel)
            {
                Task arrived;
                lock (_messages)
                {
                    _messages.RemoveAll(m => m.Id <= cursor);
                    if (_messages.Count == 0 && _arrived.Task.IsCompleted)
                        _arrived = new(TaskCreationOptions.RunContinuationsAsynchronously);
                    arrived = _messages.Count > 0 ? Task.CompletedTask : _arrived.Task;
                }
                await Task.WhenAny(arrived, Task.Delay(timeout, cancel));
                lock (_messages)
                {
                    var next = Math.Max(cursor, _messages.Count > 0 ? _messages[^1].Id : 0);
                    return ($"{{\"C\":\"{next}\",\"M\":[{string.Join(",", _messages.Select(m => m.Json))}]}}", next);
                }
            }
        }
    }
}
