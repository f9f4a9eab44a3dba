// Stands in for the product's back-end: the methods the core calls (ping, crash reports, attachments, user parameters, location
// tracking, signature setting, mobile ID, contacts, certification-centre files) and the stored files, uploads and widget pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;

namespace Server
{
    static class Core
    {
        public sealed class Attachment
        {
            public string Table { get; set; }
            public string KeyValue { get; set; }
            public int Ndor { get; set; }
            public string FileName { get; set; }
            public string StoredName { get; set; }
            public string Type { get; set; }
            public string User { get; set; }
            public DateTime Added { get; set; }
        }

        public sealed class Widget
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public string Html { get; set; }
        }

        public sealed class GlSign
        {
            public bool IsTest { get; set; }
        }

        [Method("PING", Anonymous = true)]
        static object Ping(Call c) => new { Result = true };

        [Method("CRASHREPORT.ADD", Anonymous = true)]
        static object AddCrashReport(Call c)
        {
            if (c.Params?["DATA"] is not JsonObject report)
                return false;
            c.Store.Section<List<JsonObject>>("crashReports").Add((JsonObject)report.DeepClone());
            Console.WriteLine("[crash report] " + report["MESSAGE"]);
            return true;
        }

        /// <summary>Attaches an uploaded file to a table's record as its next number (NDOR).</summary>
        [Method("ADDATTACHMENT")]
        static object AddAttachment(Call c)
        {
            var stored = c.Str("UploadResult");
            if (stored == null || !c.Store.Files.ContainsKey(stored))
                return false;
            var attachments = c.Store.Section<List<Attachment>>("attachments");
            var table = c.Str("Table");
            var key = c.Str("KeyValue");
            attachments.Add(new Attachment
            {
                Table = table, KeyValue = key, Ndor = attachments.Count(a => a.Table == table && a.KeyValue == key) + 1,
                FileName = c.Str("FileName") ?? stored, StoredName = stored, Type = c.Str("Type"), User = c.User?.Login, Added = DateTime.Now,
            });
            return true;
        }

        /// <summary>Copies the attachment to a temporary file named after it, for /files.</summary>
        [Method("GETATTACHMENT")]
        static object GetAttachment(Call c)
        {
            var ndor = c.Get<int>("NDOR");
            var attachment = c.Store.Section<List<Attachment>>("attachments")
                .FirstOrDefault(a => a.Table == c.Str("TableName") && a.KeyValue == c.Str("KeyValue") && a.Ndor == ndor)
                ?? throw new CallException(404, "There is no such attachment.");
            var name = c.Store.NextId() + "_" + attachment.FileName;
            c.Store.Files[name] = c.Store.Files[attachment.StoredName];
            return new { FILENAME = name, FILETYPE = Path.GetExtension(attachment.FileName).TrimStart('.') };
        }

        [Method("MP.USERPARAM")]
        static object UserParameters(Call c) => c.Store.UserByLogin(c.Str("login")) == null
            ? new { SUCCESS = false, ERRORMESSAGE = "There is no user " + c.Str("login") + "." }
            : new { SUCCESS = true, ERRORMESSAGE = (string)null };

        [Method("LOCATION.GETTRACKINGPARAMETERS")]
        static object TrackingParameters(Call c)
        {
            var enabled = c.User.Tracking > 0 && !string.IsNullOrEmpty(c.Str("MACADDRESS"));
            return new { SUCCESS = true, ENABLED = enabled, INTERVAL = enabled ? c.User.Tracking : 0 };
        }

        [Method("GLSIGN.GET", Anonymous = true)]
        static object GetGlSign(Call c) => new { SUCCESS = true, ISTEST = c.Store.Section<GlSign>("glSign").IsTest };

        /// <summary>The user with the phone at the operator signs DATA (Base64 of the data, or of its SHA-256 hash with SIGNHASH) with
        /// the key the back-end keeps for them; reply null when nobody there has mobile ID.</summary>
        [Method("MOBILEID.SIGN", Anonymous = true)]
        static object MobileIdSign(Call c)
        {
            var operatorCode = c.Get<int?>("OPERATOR");
            var user = c.Store.Users.FirstOrDefault(u => u.MobileOperator != null && u.MobileOperator == operatorCode && u.HasPhone(c.Str("PHONE")));
            byte[] data;
            try { data = Convert.FromBase64String(c.Str("DATA") ?? ""); }
            catch (FormatException) { return null; }
            if (user == null)
                return null;

            var certification = c.Store.Section<Certification>("certification");
            var key = certification.KeyOf("mobile " + user.Id, user);
            var sign = certification.Sign(key, user, c.Get<bool>("SIGNHASH") ? data : SHA256.HashData(data));
            return new
            {
                SIGN = sign,
                SIGNATUREINFO = new
                {
                    SUCCESS = true, FAILREASON = "", DATETIME = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SIGNER = user.Name,
                    OWNERINFO = new
                    {
                        issuer = key.Issuer, issuerCN = certification.Ca.Name, serial = key.SerialNumber, subject = key.Subject, subjCN = user.Name,
                        subjFullName = user.Name, subjPhone = user.Phone, subjEMail = user.Email,
                    },
                },
            };
        }

        [Method("CONTACTS.UPDATE")]
        static object UpdateContacts(Call c)
        {
            var withPhoto = c.Get<bool>("WITHPHOTO");
            return ((c.Params?["CONTACTS"] as JsonArray) ?? new JsonArray())
                .Select(contact => c.Store.UserByLogin(contact?["LOGIN"] is JsonValue login ? login.ToString() : null))
                .Where(user => user != null)
                .Select(user => new { LOGIN = user.Login, NAME = user.Name, PHOTO = withPhoto ? user.Photo : null })
                .ToList();
        }

        /// <summary>CAs.json and CACertificates.p7b (the centre's certificate), each named only when the client's version is older.</summary>
        [Method("KCC.GETFILES", Anonymous = true)]
        static object GetCertificationFiles(Call c)
        {
            var certification = c.Store.Section<Certification>("certification");
            var newCas = c.Str("VersionCas") != certification.VersionCas;
            var newCert = c.Str("VersionCert") != certification.VersionCert;
            c.Store.Files["CAs.json"] = Encoding.UTF8.GetBytes(certification.Centres.ToJsonString());
            c.Store.Files["CACertificates.p7b"] = new X509Certificate2Collection(certification.Authority).Export(X509ContentType.Pkcs7);
            return new
            {
                FILECAS = newCas ? "CAs.json" : "", FILECERT = newCert ? "CACertificates.p7b" : "",
                VERSIONCAS = newCas ? certification.VersionCas : "", VERSIONCERT = newCert ? certification.VersionCert : "",
            };
        }

        [Routes]
        static void Map(IEndpointRouteBuilder app, ServerHost host)
        {
            var store = host.Store;
            var types = new FileExtensionContentTypeProvider();
            IResult file(string name) => store.Files.TryGetValue(name, out var content)
                ? Results.File(content, types.TryGetContentType(name, out var type) ? type : "application/octet-stream")
                : Results.NotFound();
            app.MapGet("/files/{name}", file);
            app.MapGet("/content/{name}", file);
            app.MapPost("/upload", async (HttpContext http) =>
            {
                var form = await http.Request.ReadFormAsync();
                var upload = form.Files["file"];
                if (store.SessionOf(form["ticket"]) == null)
                    return Results.Unauthorized();
                if (upload == null)
                    return Results.BadRequest();
                using var content = new MemoryStream();
                await upload.CopyToAsync(content);
                return Json.Reply(store.AddFile(upload.FileName, content.ToArray()));
            });
            app.MapGet("/widget", (HttpContext http) =>
            {
                var user = store.SessionOf(http.Request.Query["ticket"])?.User;
                Widget widget;
                lock (store)
                    widget = store.Section<List<Widget>>("widgets").FirstOrDefault(w => w.Id == http.Request.Query["id"]);
                if (user == null || widget == null)
                    return user == null ? Results.Unauthorized() : Results.NotFound();
                var title = WebUtility.HtmlEncode(widget.Title);
                return Results.Content($"<html><head><title>{title}</title></head><body><h1>{title}</h1><p>{WebUtility.HtmlEncode(user.Name)}</p>{widget.Html}</body></html>", "text/html");
            });
        }
    }
}
