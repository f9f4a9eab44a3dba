using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.WebService;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.CoreStandard
{
    /// <summary>
    /// Calls the server: a POST of {"method", "params", "ticket"} as JSON to Settings.Url (or CustomUrl); the reply body is
    /// the method's JSON. A failed call gives null (false for ExecuteBool), and one that finds no server on the network is announced with
    /// "WebServiceExceptionOccured"; a cancelled token throws OperationCanceledException.
    /// A 401 reply means the ticket has expired: the user is signed in again and the call repeated once.
    /// </summary>
    public static class WebServiceHelper
    {
        static readonly TimeSpan _timeout = TimeSpan.FromSeconds(60);
        static readonly TimeSpan _longTimeout = TimeSpan.FromMinutes(10);
        static readonly Dictionary<string, HttpClient> _clients = new Dictionary<string, HttpClient>();

        public static async Task<T> Execute<T>(string activity, object postData = null, ExecuteParameters executeParameters = null)
        {
            return deserialize<T>(await send(activity, postData, executeParameters, _timeout).ConfigureAwait(false));
        }

        /// <summary>
        /// The reply as text; a JSON string reply gives its value.
        /// </summary>
        public static async Task<string> Execute(string activity, object postData = null, ExecuteParameters executeParameters = null)
        {
            return toText(await send(activity, postData, executeParameters, _timeout).ConfigureAwait(false));
        }

        /// <summary>
        /// For long server calculations: waits up to ten minutes.
        /// </summary>
        public static async Task<T> ExecuteLong<T>(string activity, object postData, ExecuteParameters executeParameters = null)
        {
            return deserialize<T>(await send(activity, postData, executeParameters, _longTimeout).ConfigureAwait(false));
        }

        public static async Task<bool> ExecuteBool(string activity, object postData, ExecuteParameters executeParameters = null)
        {
            return deserialize<bool?>(await send(activity, postData, executeParameters, _timeout).ConfigureAwait(false)) ?? false;
        }

        /// <summary>
        /// Sends without waiting for the reply.
        /// </summary>
        public static void ExecuteNonQuery(string activity, object postData)
        {
            _ = send(activity, postData, null, _timeout);
        }

        /// <summary>
        /// Uploads the file as multipart form data ("file", "ticket") and returns the name the server stored it under, or null.
        /// </summary>
        public static async Task<string> SendFile(string filePath)
        {
            try
            {
                using (var timeoutSource = new CancellationTokenSource(_longTimeout))
                using (var stream = File.OpenRead(filePath))
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(Settings.Ticket ?? string.Empty), "ticket");
                    content.Add(new StreamContent(stream), "file", Path.GetFileName(filePath));
                    using (var response = await clientFor(Settings.Url, null).PostAsync(GetServiceUrl("upload"), content, timeoutSource.Token).ConfigureAwait(false))
                    {
                        var reply = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return response.IsSuccessStatusCode ? toText(reply) : null;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog("SendFile", filePath, e.Message);
                return null;
            }
        }

        public static string GetSignalRUrl() => GetServiceUrl("signalr");

        public static string GetFileUrl(string fileName) => GetServiceUrl("files/" + Uri.EscapeDataString(fileName ?? string.Empty));

        public static string GetContentFileUrl(string name) => GetServiceUrl("content/" + Uri.EscapeDataString(name ?? string.Empty));

        /// <summary>
        /// An address under the service: Settings.Url without its query, "/" and the path.
        /// </summary>
        public static string GetServiceUrl(string path) => (Settings.Url ?? string.Empty).Split('?')[0].TrimEnd('/') + "/" + path;

        static async Task<string> send(string activity, object postData, ExecuteParameters executeParameters, TimeSpan timeout, bool isRetry = false)
        {
            var parameters = executeParameters ?? new ExecuteParameters();
            var url = parameters.CustomUrl ?? Settings.Url;
            if (string.IsNullOrEmpty(url) || Settings.CheckNetworkStatus && !ApplicationBase.IsNetworkReachable)
                return null;

            // Built before the first await, so a call not awaited still carries the ticket of the moment it was made.
            var body = JsonConvert.SerializeObject(new { method = activity, @params = postData, ticket = parameters.IsAnonymous ? null : Settings.Ticket });
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(parameters.CancellationToken))
                    using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        timeoutSource.CancelAfter(timeout);
                        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                        request.Headers.TryAddWithoutValidation("Accept-Language", Settings.Culture);
                        if (!string.IsNullOrEmpty(parameters.QuotaId))
                            request.Headers.TryAddWithoutValidation("X-Quota-Id", parameters.QuotaId);

                        using (var response = await clientFor(url, parameters.Certificate).SendAsync(request, timeoutSource.Token).ConfigureAwait(false))
                        {
                            var reply = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (response.IsSuccessStatusCode)
                                return reply;

                            LogHelper.WriteToLog("WebServiceHelper", activity, (int)response.StatusCode + " " + reply);
                            if (response.StatusCode != HttpStatusCode.Unauthorized || parameters.IsAnonymous || isRetry)
                                return null;
                            break;
                        }
                    }
                }
                catch (Exception e) when (!parameters.CancellationToken.IsCancellationRequested)
                {
                    LogHelper.WriteToLog("WebServiceHelper", activity, e.Message);
                    if (attempt >= parameters.TryConnectCount)
                    {
                        // A server that cannot be reached or does not answer while the network is up is announced.
                        if (ApplicationBase.IsNetworkReachable && (e is HttpRequestException || e is OperationCanceledException))
                            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(ApplicationBase.Current, "WebServiceExceptionOccured"));
                        return null;
                    }
                }
            }

            var loginInfo = await LoginHelper.TryLoginFromCurrentSessionOrSecureStorage().ConfigureAwait(false);
            if (loginInfo == null || !loginInfo.Success)
                return null;
            return await send(activity, postData, executeParameters, timeout, true).ConfigureAwait(false);
        }

        /// <summary>
        /// One client per client certificate and server certificate check; the certificate comes from the call or, when
        /// Settings.UseClientCertificate is on, from the store for the address.
        /// </summary>
        static HttpClient clientFor(string url, ClientCertificate certificate)
        {
            if (certificate == null && Settings.UseClientCertificate)
                certificate = DependencyService.Get<IClientCertificateStorage>()?.FindCertificateForService(url);
            var isInsecure = Settings.Urls.Any(u => u.FullWebServiceUrl == url && u.UseInsecureSSLHander);
            var key = (certificate?.RawData ?? string.Empty) + isInsecure;
            lock (_clients)
            {
                if (_clients.TryGetValue(key, out var client))
                    return client;

                var handler = new HttpClientHandler();
                if (certificate != null)
                    handler.ClientCertificates.Add(new X509Certificate2(Convert.FromBase64String(certificate.RawData), certificate.PassPhrase));
                if (isInsecure)
                    handler.ServerCertificateCustomValidationCallback = (message, serverCertificate, chain, errors) => true;
                return _clients[key] = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            }
        }

        static T deserialize<T>(string reply)
        {
            if (string.IsNullOrEmpty(reply))
                return default(T);

            try
            {
                return JsonConvert.DeserializeObject<T>(reply);
            }
            catch (JsonException e)
            {
                LogHelper.WriteToLog("WebServiceHelper", e.Message, reply);
                return default(T);
            }
        }

        static string toText(string reply) => reply != null && reply.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(reply) : reply;
    }
}
