// Stands in for the product's back-end: sign-in (AUTH.*). Besides, under /standin, what outside services would give a person or a
// test: the one-time passwords "sent" by SMS or e-mail (also written to the console), Google/Facebook access tokens and sign-in QR
// codes, Google's exchange of a sign-in code for an access token, and key files and client certificates issued by the test certification centre.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    public static class Auth
    {
        const int Google = 3, Signature = 5, Qr = 6;

        public sealed record Sent(string To, int Mode, string Text);

        sealed record Pending(User User, string Password);

        sealed record Token(int Type, User User);

        [Method("AUTH.LOGIN", Anonymous = true)]
        static object Login(Call c)
        {
            var user = c.Store.UserByLogin(c.Str("LOGIN"));
            if (user == null || string.IsNullOrEmpty(user.Password) || user.Password != c.Str("PASSWORD"))
                return new { SUCCESS = false, ERRORMESSAGE = "Wrong login or password." };
            return signedIn(c.Store.SignIn(user, c.Str("APPID")));
        }

        [Method("AUTH.LOGOUT", Anonymous = true)]
        static object Logout(Call c) => c.Ticket != null && c.Store.Sessions.TryRemove(c.Ticket, out _);

        [Method("AUTH.GETSIGNDATA", Anonymous = true)]
        static object GetSignData(Call c)
        {
            var data = Guid.NewGuid().ToString();
            c.Store.Section<HashSet<string>>("signData").Add(data);
            return data;
        }

        /// <summary>TYPE 5: DATA is {"GUID", "SIGN"}, a signature of data from AUTH.GETSIGNDATA (its text or that text's Base64) by a
        /// certificate of the test centre whose name is a user's; 3, 4, 6: DATA is a token from /standin/token of that type.</summary>
        [Method("AUTH.LOGINALTERNATIVE", Anonymous = true)]
        static object LoginAlternative(Call c)
        {
            var type = c.Get<int>("TYPE");
            var data = c.Str("DATA") ?? "";
            User user;
            if (type == Signature)
                user = bySignature(c.Store, data);
            else
            {
                var tokens = c.Store.Section<Dictionary<string, Token>>("tokens");
                user = tokens.TryGetValue(data, out var token) && token.Type == type ? token.User : null;
                if (type == Qr)
                    tokens.Remove(data);
            }
            return user == null
                ? new { SUCCESS = false, ERRORMESSAGE = type == Signature ? "The signature is not valid." : "The sign-in data is not valid." }
                : signedIn(c.Store.SignIn(user, null));
        }

        /// <summary>MODE 0: ID is a phone number, 1: an e-mail address. The password goes to the outbox; TICKET becomes the session's.</summary>
        [Method("AUTH.SENDTEMPPASSWORD", Anonymous = true)]
        static object SendTempPassword(Call c)
        {
            var id = c.Str("ID");
            var bySms = c.Get<int>("MODE") == 0;
            var user = c.Store.Users.FirstOrDefault(u => bySms ? u.HasPhone(id) : string.Equals(u.Email, id?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (user == null)
                return new { SUCCESS = false, MESSAGE = bySms ? "No user has this phone number." : "No user has this e-mail address." };

            var password = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            var ticket = Store.NewKey();
            c.Store.Section<Dictionary<string, Pending>>("tempPasswords")[ticket] = new Pending(user, password);
            var sent = new Sent(id, bySms ? 0 : 1, "Your one-time password: " + password);
            c.Store.Section<List<Sent>>("outbox").Add(sent);
            Console.WriteLine($"[{(bySms ? "sms" : "e-mail")} to {id}] {sent.Text}");
            return new { SUCCESS = true, MESSAGE = "The password was sent to " + id + ".", TICKET = ticket, LOGIN = user.Login, USERNAME = user.Name, USERID = user.Id };
        }

        /// <summary>A user who has no password yet must set one (TEMPPASSWORDREQUIRED).</summary>
        [Method("AUTH.CHECKTEMPPASSWORD", Anonymous = true)]
        static object CheckTempPassword(Call c)
        {
            var pending = c.Store.Section<Dictionary<string, Pending>>("tempPasswords");
            var ticket = c.Str("TICKET") ?? "";
            if (!pending.TryGetValue(ticket, out var sent) || sent.Password != c.Str("PASSWORD"))
                return new { SUCCESS = false, MESSAGE = "The password is wrong." };

            pending.Remove(ticket);
            c.Store.SignIn(sent.User, null, ticket);
            var required = string.IsNullOrEmpty(sent.User.Password);
            return new { SUCCESS = true, MESSAGE = "", TEMPPASSWORDREQUIRED = required, TEMPPASSWORDMESSAGE = required ? "Choose a password to sign in with next time." : "" };
        }

        [Method("AUTH.SETTEMPPASSWORD", Anonymous = true)]
        static object SetTempPassword(Call c)
        {
            var user = c.Store.SessionOf(c.Str("TICKET"))?.User;
            var password = c.Str("PASSWORD");
            if (user == null || string.IsNullOrEmpty(password))
                return new { SUCCESS = false, ERRORMESSAGE = user == null ? "The session has ended." : "The password is empty." };
            user.Password = password;
            return new { SUCCESS = true };
        }

        /// <summary>GET /standin/outbox: what was sent; GET /standin/token?type=3|4|6&amp;user=LOGIN or e-mail: a token for
        /// AUTH.LOGINALTERNATIVE (of type 3 also a Google sign-in code); POST /standin/oauth2/token?code=C: {"access_token"} for a Google
        /// code, which is spent; GET /standin/keyfile or /standin/clientcert?user=LOGIN&amp;password=P: a key file for signature sign-in,
        /// a PKCS#12 client certificate.</summary>
        [Routes]
        static void Map(IEndpointRouteBuilder app, ServerHost host)
        {
            var store = host.Store;
            app.MapGet("/standin/outbox", () => { lock (store) return Json.Reply(store.Section<List<Sent>>("outbox")); });
            app.MapGet("/standin/token", (HttpContext http) =>
            {
                lock (store)
                {
                    var user = find(store, http.Request.Query["user"]);
                    if (user == null || !int.TryParse(http.Request.Query["type"], out var type))
                        return Results.NotFound();
                    var token = Store.NewKey();
                    store.Section<Dictionary<string, Token>>("tokens")[token] = new Token(type, user);
                    return Results.Text(token);
                }
            });
            app.MapPost("/standin/oauth2/token", (HttpContext http) =>
            {
                lock (store)
                {
                    var tokens = store.Section<Dictionary<string, Token>>("tokens");
                    // The code is read from the query string, and no client id, secret, redirect
                    // URI or grant type is looked at. Google's token endpoint takes all of these
                    // in the form body of the POST.
                    if (!tokens.Remove(http.Request.Query["code"].ToString(), out var code) || code.Type != Google)
                        return Json.Reply(new { error = "invalid_grant" }, 400);
                    var token = Store.NewKey();
                    tokens[token] = code;
                    // Only access_token and token_type come back; Google's reply also carries
                    // expires_in, which is left out here.
                    return Json.Reply(new { access_token = token, token_type = "Bearer" });
                }
            });
            app.MapGet("/standin/clientcert", (HttpContext http) =>
            {
                lock (store)
                {
                    var user = find(store, http.Request.Query["user"]);
                    return user == null ? Results.NotFound() : Results.File(store.Section<Certification>("certification").Issue(user)
                        .Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pkcs12, http.Request.Query["password"].ToString()), "application/x-pkcs12", user.Login.ToLower() + ".pfx");
                }
            });
            app.MapGet("/standin/keyfile", (HttpContext http) =>
            {
                lock (store)
                {
                    var user = find(store, http.Request.Query["user"]);
                    return user == null ? Results.NotFound() : Results.File(Encoding.UTF8.GetBytes(
                        store.Section<Certification>("certification").KeyFile(user, http.Request.Query["password"])), "application/json", user.Login.ToLower() + ".key");
                }
            });
        }

        static User find(Store store, string loginOrEmail) =>
            store.UserByLogin(loginOrEmail) ?? store.Users.FirstOrDefault(u => string.Equals(u.Email, loginOrEmail, StringComparison.OrdinalIgnoreCase));

        static User bySignature(Store store, string data)
        {
            JsonObject auth;
            try { auth = JsonNode.Parse(data) as JsonObject; }
            catch (JsonException) { return null; }
            var guid = auth?["GUID"] is JsonValue value ? value.ToString() : null;
            if (guid == null || !store.Section<HashSet<string>>("signData").Remove(guid))
                return null;

            var signed = store.Section<Certification>("certification").Verify(auth["SIGN"] is JsonValue sign ? sign.ToString() : null);
            var hashes = new[] { guid, Convert.ToBase64String(Encoding.UTF8.GetBytes(guid)) }
                .Select(text => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text))));
            return signed != null && hashes.Contains(signed.Hash) ? store.Users.FirstOrDefault(u => u.Name == signed.Signer) : null;
        }

        static object signedIn(Session session) =>
            new { SUCCESS = true, TICKET = session.Ticket, LOGIN = session.User.Login, USERID = session.User.Id, USERNAME = session.User.Name };
    }
}
