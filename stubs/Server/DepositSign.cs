// Stands in for the cloud e-signature service that DepositSignHelper calls (the app's DepositSign URL setting points at
// <server>/depositsign): accounts and their keys from data.json ("depositSign"), bearer tokens, the keys' certificates issued by the
// test certification centre to the key's user, signatures in the signature library stand-in's format.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    static class DepositSign
    {
        public sealed class Account
        {
            public string Login { get; set; }
            public string Password { get; set; }
            public string TwoFactorCode { get; set; }
            public List<Key> Keys { get; set; } = new();
        }

        public sealed class Key
        {
            public string Name { get; set; }
            public string Password { get; set; }
            public string Org { get; set; }
            public string Title { get; set; }

            /// <summary>The id of the user the key's certificate is issued to.</summary>
            public string User { get; set; }
        }

        [Routes]
        static void Map(IEndpointRouteBuilder app, ServerHost host)
        {
            var store = host.Store;
            var certification = store.Section<Certification>("certification");
            var tokens = new Dictionary<string, Account>();
            string text(JsonObject body, string name) => body?[name] is JsonValue value ? value.ToString() : null;
            Account account(HttpContext http)
            {
                var header = http.Request.Headers.Authorization.ToString();
                return header.StartsWith("Bearer ") && tokens.TryGetValue(header.Substring(7), out var found) ? found : null;
            }
            X509Certificate2 certificate(Key key) => certification.KeyOf("cloud " + key.Name, store.Users.First(u => u.Id == key.User));
            object keys(Account owner) => owner.Keys.Select(k => new
            {
                KeyName = k.Name, CertificatesInformation = new[] { information(certificate(k)) with { Org = k.Org, SubjectTitle = k.Title } },
            });

            app.MapPost("/depositsign/auth/login/", async (HttpContext http) =>
            {
                var body = await Json.Body(http);
                lock (store)
                {
                    var found = store.Section<List<Account>>("depositSign").FirstOrDefault(a => a.Login == text(body, "Login") && a.Password == text(body, "Password")
                        && (a.TwoFactorCode ?? "") == (text(body, "TwoFactorCode") ?? ""));
                    if (found == null)
                        return Json.Reply(new { Message = "Wrong login, password or code." }, 401);
                    var token = Store.NewKey();
                    tokens[token] = found;
                    return Json.Reply(new { Token = token, KeysInfo = keys(found) });
                }
            });
            app.MapGet("/depositsign/keys/", (HttpContext http) =>
            {
                lock (store)
                    return account(http) is Account owner ? Json.Reply(keys(owner)) : Json.Reply(new { Message = "Sign in first." }, 401);
            });
            app.MapPost("/depositsign/sign/file/", async (HttpContext http) =>
            {
                var body = await Json.Body(http);
                lock (store)
                {
                    var owner = account(http);
                    var key = owner?.Keys.FirstOrDefault(k => k.Name == text(body, "KeyName"));
                    if (key == null || key.Password != text(body, "Password"))
                        return Json.Reply(new { Message = owner == null ? "Sign in first." : "Wrong key or key password." }, owner == null ? 401 : 400);
                    byte[] data;
                    try { data = Convert.FromBase64String(text(body, "FileData") ?? ""); }
                    catch (FormatException) { return Json.Reply(new { Message = "FileData is not Base64." }, 400); }
                    var user = store.Users.First(u => u.Id == key.User);
                    return Json.Reply(new { SignedData = certification.Sign(certificate(key), user, SHA256.HashData(data)) });
                }
            });
            app.MapPost("/depositsign/file/unsign/", async (HttpContext http) =>
            {
                var body = await Json.Body(http);
                lock (store)
                {
                    if (account(http) == null)
                        return Json.Reply(new { Message = "Sign in first." }, 401);
                    var signed = certification.Verify(text(body, "FileData"));
                    if (signed == null)
                        return Json.Reply(new { Message = "The signature is not valid." }, 400);
                    var info = information(signed.Certificate);
                    return Json.Reply(new
                    {
                        Signs = new[]
                        {
                            new
                            {
                                info.FullName, EMail = (string)signed.Info["Email"], info.Issuer, info.IssuerCN, info.Serial, info.StartDate, info.ExpireDate,
                                SignDateTime = (DateTime)signed.Info["DateSign"],
                            },
                        },
                    });
                }
            });
        }

        static Information information(X509Certificate2 certificate) => new(certificate.GetNameInfo(X509NameType.SimpleName, false), certificate.Issuer,
            certificate.GetNameInfo(X509NameType.SimpleName, true), certificate.SerialNumber, certificate.NotBefore.ToUniversalTime(), certificate.NotAfter.ToUniversalTime());

        sealed record Information(string FullName, string Issuer, string IssuerCN, string Serial, DateTime StartDate, DateTime ExpireDate)
        {
            public string Org { get; init; }
            public string SubjectTitle { get; init; }
        }
    }
}
