// Stands in for the back-end's signature service (section "certification" of data.json): the test certification centre whose key
// is kept there, the certificates it issues to users (CN = the user's name), and signing and verifying in the format of the
// signature library's stand-in (stubs/EUSignStandardCommon/SignatureManager.cs): base64 of {"Certificate", "Info", "Hash", "Value"}.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace Server
{
    public sealed class Certification
    {
        readonly Dictionary<string, X509Certificate2> _keys = new();
        X509Certificate2 _authority;

        public string VersionCas { get; set; }
        public string VersionCert { get; set; }
        public Centre Ca { get; set; }

        /// <summary>The list served as CAs.json.</summary>
        public JsonArray Centres { get; set; }

        public sealed class Centre
        {
            public string Name { get; set; }

            /// <summary>Base64 of the EC private key (SEC1 DER).</summary>
            public string Key { get; set; }
        }

        public sealed record Signed(string Signer, string Hash, JsonObject Info, X509Certificate2 Certificate);

        public X509Certificate2 Authority => _authority ??= createAuthority();

        /// <summary>The key (certificate with private key) the back-end holds for a user under a name; made on first use.</summary>
        public X509Certificate2 KeyOf(string name, User user) => _keys.TryGetValue(name, out var key) ? key : _keys[name] = Issue(user);

        public X509Certificate2 Issue(User user)
        {
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var names = new X500DistinguishedNameBuilder();
            names.AddCommonName(user.Name);
            var serial = RandomNumberGenerator.GetBytes(8);
            serial[0] &= 0x7f;
            using var certificate = new CertificateRequest(names.Build(), key, HashAlgorithmName.SHA256)
                .Create(Authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2), serial);
            return certificate.CopyWithPrivateKey(key);
        }

        /// <summary>A key file of the signature library's stand-in, its PKCS#12 protected by the password.</summary>
        public string KeyFile(User user, string password) => Json.Text(new
        {
            Subject = new { UserSign = user.Name, user.Email },
            Pfx = Convert.ToBase64String(Issue(user).Export(X509ContentType.Pkcs12, password)),
        });

        /// <summary>Signs the SHA-256 hash of some data with the key.</summary>
        public string Sign(X509Certificate2 key, User user, byte[] hash)
        {
            var info = Json.Text(new
            {
                DateSign = DateTime.Now, UserSign = user.Name, user.Email, KeyCertificationCenter = Ca.Name, KeyNumber = key.SerialNumber,
            });
            var hashText = Convert.ToBase64String(hash);
            using var ecdsa = key.GetECDsaPrivateKey();
            var value = ecdsa.SignData(Encoding.UTF8.GetBytes(info + "\n" + hashText), HashAlgorithmName.SHA256);
            var envelope = Json.Text(new { Certificate = Convert.ToBase64String(key.RawData), Info = info, Hash = hashText, Value = Convert.ToBase64String(value) });
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(envelope));
        }

        /// <summary>The signature's signer and hash when its value is right and its certificate was issued by the centre; else null.</summary>
        public Signed Verify(string signature)
        {
            try
            {
                var envelope = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(signature)));
                var info = (string)envelope["Info"];
                var hash = (string)envelope["Hash"];
                var certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String((string)envelope["Certificate"]));
                using var chain = new X509Chain();
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(Authority);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                using var key = certificate.GetECDsaPublicKey();
                if (key != null && chain.Build(certificate)
                    && key.VerifyData(Encoding.UTF8.GetBytes(info + "\n" + hash), Convert.FromBase64String((string)envelope["Value"]), HashAlgorithmName.SHA256))
                    return new Signed(certificate.GetNameInfo(X509NameType.SimpleName, false), hash, JsonNode.Parse(info).AsObject(), certificate);
            }
            catch (Exception e) when (e is FormatException || e is System.Text.Json.JsonException || e is CryptographicException
                || e is ArgumentException || e is InvalidOperationException || e is NullReferenceException)
            {
                // A damaged signature is not a valid one.
            }
            return null;
        }

        X509Certificate2 createAuthority()
        {
            var key = ECDsa.Create();
            key.ImportECPrivateKey(Convert.FromBase64String(Ca.Key), out _);
            var request = new CertificateRequest("CN=" + Ca.Name, key, HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            return request.CreateSelfSigned(new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2100, 1, 1, 0, 0, 0, TimeSpan.Zero));
        }
    }
}
