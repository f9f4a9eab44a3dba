// Stand-in for the signature library's SignatureManager: key files, signing and verifying with .NET's ECDSA P-256 and SHA-256 in place of the national algorithms.
//
// Key file (the file the user picks; SavePrivateKey stores it as is): UTF-8 JSON
//   {"Subject": {"UserSign", "Email", "Post", "Organization", "City", "OrganizationStateCode", "UserStateCode"},
//    "Pfx": base64 of a PKCS#12 protected by the key's password, holding an ECDSA P-256 private key and its X.509 certificate
//           (the certificate's issuer CN is the certification centre, one of a KCC's Names; its serial number is the key number)}.
// Signature (what Sign and SignOnce return, detached): base64 of UTF-8 JSON
//   {"Certificate": base64 DER of the signer's certificate,
//    "Info": the SignatureInfo as JSON text (DateSign ISO 8601, KeyCertificationCenter = issuer CN, KeyNumber = serial number),
//    "Hash": base64 SHA-256 of the signed data,
//    "Value": base64 ECDSA signature (IEEE P1363 r||s) with SHA-256 over UTF-8 of Info + "\n" + Hash, made with the certificate's key}.
// CAs.json (in the application-data folder, where CertificationUpdateHelper downloads it): [{"Names": ["Test CA"], "IsTest": true}, ...].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using EUSignStandardCommon.Helpers;
using EUSignStandardCommon.Model;
using Newtonsoft.Json;

namespace EUSignStandardCommon
{
    public static class SignatureManager
    {
        const string NoHardwareKey = "No hardware key is connected.";
        const string NoKey = "The private key is not specified.";
        static Key loaded;
        static string loadedPath;

        public static event EventHandler HardwareKeysChanged;

        public static void Initialize() => GetStorageDirectory();

        // There is no USB or Bluetooth key reader on this machine.
        public static void InitUsb() { }

        public static Task<List<HardwareKey>> GetHardwareKeys() => Task.FromResult(new List<HardwareKey>());

        public static string GetStorageDirectory() =>
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "EUSign")).FullName;

        public static List<KCC> GetKCCs()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CAs.json");
            return (File.Exists(path) ? JsonConvert.DeserializeObject<List<KCC>>(File.ReadAllText(path)) : null) ?? new List<KCC>();
        }

        public static List<string> GetPrivateKeysNames(string storageUserId, string serverId)
        {
            var folder = KeyFolder(storageUserId, serverId);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToList() : new List<string>();
        }

        /// <summary>Stores a key file for the user and server; it must be one, and open with pwd when pwd is given.</summary>
        public static Task<bool> SavePrivateKey(string name, byte[] data, string pwd, string storageUserId, string serverId)
        {
            try
            {
                if (pwd == null) Parse(data);
                else Open(data, pwd);
            }
            catch (KeyException)
            {
                return Task.FromResult(false);
            }
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(KeyFolder(storageUserId, serverId)).FullName, Path.GetFileName(name)), data);
            return Task.FromResult(true);
        }

        /// <summary>Asks for the key's password and keeps the opened key for signing until ResetPrivateKey.</summary>
        public static async Task<OperationResult> ReadPrivateKey(string keyName, string storageUserId, string serverId, IProgressDialog loading)
        {
            var path = Path.Combine(KeyFolder(storageUserId, serverId), keyName ?? "");
            if (string.IsNullOrEmpty(keyName) || !File.Exists(path)) return new OperationResult(NoKey);
            loading?.Hide();
            var answer = await UserDialogs.Instance.PromptAsync(new PromptConfig { Title = "Password of the key " + keyName, InputType = InputType.Password });
            loading?.Show();
            if (!answer.Ok) return new OperationResult("The operation is cancelled.");
            try
            {
                var key = Open(File.ReadAllBytes(path), answer.Text);
                if (EUSettings.CertificationCenter != null) CheckIssuer(key, new[] { EUSettings.CertificationCenter });
                loaded = key;
                loadedPath = path;
                return new OperationResult { Success = true };
            }
            catch (KeyException e)
            {
                return new OperationResult(e.Message);
            }
        }

        public static void ResetPrivateKey() => loaded = null;

        public static async Task<GetPrivateKeyInfoResult> GetPrivateKeyInfo(IProgressDialog loading, string storageUserId, string serverId, List<KCC> kccs)
        {
            try
            {
                var key = await CurrentKey(loading, storageUserId, serverId);
                CheckIssuer(key, kccs ?? new List<KCC>());
                var c = key.Certificate;
                var s = key.Subject;
                var fields = new[]
                {
                    ("issuer", c.Issuer), ("issuerCN", key.Issuer), ("serial", c.SerialNumber), ("subject", c.Subject), ("subjCN", s.UserSign),
                    ("subjOrg", s.Organization), ("subjTitle", s.Post), ("subjLocality", s.City), ("subjFullName", s.UserSign), ("subjEMail", s.Email),
                    ("subjEDRPOUCode", s.OrganizationStateCode), ("subjDRFOCode", s.UserStateCode),
                    ("certBeginTime", c.NotBefore.ToString("yyyy-MM-dd HH:mm:ss")), ("certEndTime", c.NotAfter.ToString("yyyy-MM-dd HH:mm:ss")),
                };
                var lines = new[] { "+" }.Concat(fields.Where(f => !string.IsNullOrEmpty(f.Item2)).Select(f => f.Item1 + "=" + f.Item2));
                return new GetPrivateKeyInfoResult { Success = true, PrivateKeyInfo = string.Join("\r\n", lines) };
            }
            catch (KeyException e)
            {
                return new GetPrivateKeyInfoResult { Error = e.Message };
            }
        }

        /// <summary>Signs with the key chosen in EUSettings, reading it (with a password prompt) unless it is open already.</summary>
        public static async Task<SignatureResult> Sign(byte[] data, IProgressDialog loading, string storageUserId, string serverId)
        {
            try
            {
                return SignWith(await CurrentKey(loading, storageUserId, serverId), data);
            }
            catch (KeyException e)
            {
                return new SignatureResult(e.Message);
            }
        }

        /// <summary>Signs with the given key file and password, without keeping the key.</summary>
        public static Task<SignatureResult> SignOnce(byte[] data, KeyBase key, string password, KCC kcc)
        {
            try
            {
                if (key is HardwareKey) throw new KeyException(NoHardwareKey);
                var opened = Open((key as PrivateKey)?.KeyData ?? throw new KeyException(NoKey), password);
                if (kcc != null) CheckIssuer(opened, new[] { kcc });
                return Task.FromResult(SignWith(opened, data));
            }
            catch (KeyException e)
            {
                return Task.FromResult(new SignatureResult(e.Message));
            }
        }

        public static Task<SignatureResult> Verify(string signature, byte[] data)
        {
            try
            {
                var envelope = JsonConvert.DeserializeObject<Envelope>(Encoding.UTF8.GetString(Convert.FromBase64String(signature))) ?? throw new FormatException();
                if (envelope.Hash != Hash(data)) return Task.FromResult(new SignatureResult("The signature was made for other data."));
                using (var certificate = new X509Certificate2(Convert.FromBase64String(envelope.Certificate)))
                using (var ecdsa = certificate.GetECDsaPublicKey())
                    if (ecdsa?.VerifyData(Encoding.UTF8.GetBytes(envelope.Info + "\n" + envelope.Hash), Convert.FromBase64String(envelope.Value), HashAlgorithmName.SHA256) == true)
                        return Task.FromResult(new SignatureResult(signature, JsonConvert.DeserializeObject<SignatureInfo>(envelope.Info)));
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is CryptographicException || e is ArgumentException)
            {
                // A damaged signature is an invalid one.
            }
            return Task.FromResult(new SignatureResult("The signature is not valid."));
        }

        /// <summary>Hashes the file with SHA-256 (base64) for a mobile ID operator.</summary>
        public static OperationResult GetFileHash(string fileName, Operators operatorCode, out string hash)
        {
            hash = null;
            try
            {
                hash = Hash(File.ReadAllBytes(fileName));
                return new OperationResult { Success = true };
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return new OperationResult(e.Message);
            }
        }

        // No tunnel is opened: the gateway is reached directly, so the local port handed back is the gateway's own port. The key must be a
        // key file: a saved one is looked up by name among the stored keys; a new one, once connected, is stored under its name and becomes
        // the key of EUSettings (with its centre), which the connection is opened with again.
        public static Task<SecurityConnectResult> SecurityConnect(string keyName, KCC kcc, string title, string gatewayAddress, int gatewayPort, IProgressDialog loading = null)
        {
            var path = string.IsNullOrEmpty(keyName) ? null : Directory.GetFiles(GetStorageDirectory(), Path.GetFileName(keyName), SearchOption.AllDirectories).FirstOrDefault();
            return Task.FromResult(Connect(path == null ? NoKey : KeyError(File.ReadAllBytes(path)), gatewayAddress, gatewayPort));
        }

        public static Task<SecurityConnectResult> SecurityConnect(KeyBase key, KCC kcc, string title, string gatewayAddress, int gatewayPort, IProgressDialog loading = null, bool newKey = false)
        {
            var data = (key as PrivateKey)?.KeyData;
            var result = Connect(key is HardwareKey ? NoHardwareKey : data == null ? NoKey : KeyError(data), gatewayAddress, gatewayPort);
            if (result.Success && newKey)
            {
                File.WriteAllBytes(Path.Combine(GetStorageDirectory(), Path.GetFileName(key.Name)), data);
                EUSettings.PrivateKeyName = key.Name;
                EUSettings.CertificationCenter = kcc;
            }
            return Task.FromResult(result);
        }

        public static void SecurityDisconnect(int localPort) { }

        static SecurityConnectResult Connect(string error, string gatewayAddress, int gatewayPort)
        {
            if (error == null && (string.IsNullOrEmpty(gatewayAddress) || gatewayPort <= 0 || gatewayPort > 65535)) error = "The gateway address or port is wrong.";
            return error == null ? new SecurityConnectResult { Success = true, LocalPort = gatewayPort } : new SecurityConnectResult { Error = error };
        }

        static string KeyError(byte[] data)
        {
            try
            {
                Parse(data);
                return null;
            }
            catch (KeyException e)
            {
                return e.Message;
            }
        }

        static async Task<Key> CurrentKey(IProgressDialog loading, string storageUserId, string serverId)
        {
            if (EUSettings.UseHardwareKey) throw new KeyException(NoHardwareKey);
            if (loaded == null || loadedPath != Path.Combine(KeyFolder(storageUserId, serverId), EUSettings.PrivateKeyName ?? ""))
            {
                var read = await ReadPrivateKey(EUSettings.PrivateKeyName, storageUserId, serverId, loading);
                if (!read.Success) throw new KeyException(read.Error);
            }
            return loaded;
        }

        static SignatureResult SignWith(Key key, byte[] data)
        {
            var info = key.Info(DateTime.Now);
            var infoJson = JsonConvert.SerializeObject(info);
            var hash = Hash(data);
            byte[] value;
            using (var ecdsa = key.Certificate.GetECDsaPrivateKey())
                value = ecdsa.SignData(Encoding.UTF8.GetBytes(infoJson + "\n" + hash), HashAlgorithmName.SHA256);
            var envelope = new Envelope { Certificate = Convert.ToBase64String(key.Certificate.RawData), Info = infoJson, Hash = hash, Value = Convert.ToBase64String(value) };
            return new SignatureResult(Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(envelope))), info);
        }

        static void CheckIssuer(Key key, IEnumerable<KCC> centres)
        {
            if (!centres.Any(c => c?.Names?.Contains(key.Issuer) == true))
                throw new KeyException($"The key's certificate was issued by \"{key.Issuer}\", which is not among the certification centres given.");
        }

        static KeyFile Parse(byte[] data)
        {
            try
            {
                var file = JsonConvert.DeserializeObject<KeyFile>(Encoding.UTF8.GetString(data));
                if (file?.Pfx != null) return file;
            }
            catch (JsonException) { }
            throw new KeyException("This is not a key file.");
        }

        static Key Open(byte[] data, string password)
        {
            var file = Parse(data);
            try
            {
                var certificate = new X509Certificate2(Convert.FromBase64String(file.Pfx), password);
                using (var ecdsa = certificate.GetECDsaPrivateKey())
                    if (ecdsa == null) throw new CryptographicException();
                return new Key(certificate, file.Subject ?? new SignatureInfo());
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                throw new KeyException("The key cannot be read: the password is wrong or the key file is damaged.");
            }
        }

        static string KeyFolder(string storageUserId, string serverId) => Path.Combine(GetStorageDirectory(), "Keys", Safe(storageUserId), Safe(serverId));

        static string Safe(string part) => string.Concat((part ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

        static string Hash(byte[] data)
        {
            using (var sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(data));
        }

        sealed class Key
        {
            public Key(X509Certificate2 certificate, SignatureInfo subject)
            {
                Certificate = certificate;
                Subject = subject;
            }

            public X509Certificate2 Certificate { get; }
            public SignatureInfo Subject { get; }
            public string Issuer => Certificate.GetNameInfo(X509NameType.SimpleName, true);

            public SignatureInfo Info(DateTime when) => new SignatureInfo
            {
                DateSign = when, UserSign = Subject.UserSign, Email = Subject.Email, Post = Subject.Post, Organization = Subject.Organization, City = Subject.City,
                OrganizationStateCode = Subject.OrganizationStateCode, UserStateCode = Subject.UserStateCode, KeyCertificationCenter = Issuer, KeyNumber = Certificate.SerialNumber,
            };
        }

        sealed class KeyFile
        {
            public SignatureInfo Subject { get; set; }
            public string Pfx { get; set; }
        }

        sealed class Envelope
        {
            public string Certificate { get; set; }
            public string Info { get; set; }
            public string Hash { get; set; }
            public string Value { get; set; }
        }

        sealed class KeyException : Exception
        {
            public KeyException(string message) : base(message) { }
        }
    }
}
