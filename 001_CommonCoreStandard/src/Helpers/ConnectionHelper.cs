/*
 * Checks web-service addresses by sending PING and opens secured tunnels to them. CheckConnection
 * writes each candidate into the shared Settings.Url before pinging, tries up to three variants
 * (as entered, with scheme and service path added, then plain http), and either leaves the working
 * address in Settings or restores the old one. EstablishSecureConnection finds a stored secure
 * endpoint, opens a tunnel through SignatureManager to a local port and verifies the tunneled
 * address with CheckConnection before saving it. Ping runs a similar probe but passes candidates
 * as CustomUrl, leaving Settings alone, and returns a PingStatus without showing messages.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard.Model;
using Plugin.Connectivity;
using Common.CoreStandard.Properties;

namespace Common.CoreStandard.Helpers
{
    public static class ConnectionHelper
    {
        /// <summary>
        /// Returns the address that answered PING, or null. On success Settings.Url keeps that
        /// address, and a passed certificate leaves UseClientCertificate on; a cancelled or failed
        /// check restores both settings. A toast is shown when there is no network or all attempts
        /// fail, but not for an empty URL or a cancel.
        /// </summary>
        public static async Task<string> CheckConnection(string webServiceUrl, bool showLoading = false, ClientCertificate certificate = null)
        {
            if (string.IsNullOrEmpty(webServiceUrl))
            {
                LogHelper.WriteToLog("CheckConnection", "Url not set");
                return null;
            }

            if (!ApplicationBase.IsNetworkReachable)
            {
                LogHelper.WriteToLog("CheckConnection", "No active network connection (CrossConnectivity)");
                UserDialogs.Instance.Toast(Resources.NoNetworkConnection);
                return null;
            }

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            string fullWebServiceUrl = webServiceUrl;

            ExecuteParameters executeParameters = new ExecuteParameters
            {
                TryConnectCount = 5,
                IsAnonymous = true,
                CancellationToken = cancellationTokenSource.Token
            };
            IProgressDialog loading = null;
            if (showLoading)
            {
                loading = UserDialogs.Instance.Loading(Resources.CheckingServerConnection,
                    () => cancellationTokenSource.Cancel(), Environment.NewLine + Resources.Cancel);
            }

            string previousUrl = Settings.Url;
            bool previousUseCertificate = Settings.UseClientCertificate;
            if (certificate != null)
            {
                Settings.UseClientCertificate = true;
                executeParameters.Certificate = certificate;
            }

            bool isCorrect = false;

            // None of the PING calls here passes a CustomUrl; the address under test is whatever
            // was placed in Settings.Url just before each call.
            Settings.Url = webServiceUrl;

            var pingResult = new PingResult();
            try
            {
                // Cancellation from the loading dialog is caught only during this 250 ms pause,
                // which then hides the dialog, restores both saved settings and returns null.
                await Task.Delay(TimeSpan.FromMilliseconds(250), cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                loading?.Hide();
                Settings.Url = previousUrl;
                Settings.UseClientCertificate = previousUseCertificate;
                return null;
            }
            pingResult = await WebServiceHelper.Execute<PingResult>("PING", executeParameters: executeParameters).ConfigureAwait(false);
            if (pingResult != null && pingResult.Result)
            {
                LogHelper.WriteToLog("CheckConnection", "URL - " + webServiceUrl, "Success");
                isCorrect = true;
                fullWebServiceUrl = Settings.Url;
            }
            else
            {
                LogHelper.WriteToLog("CheckConnection", "URL - " + webServiceUrl, "Fail");
                string url = Settings.Url;
                string[] urlParts = url.Split('?');

                if (!urlParts[0].StartsWith("https://") && !urlParts[0].StartsWith("http://"))
                {
                    urlParts[0] = "https://" + urlParts[0];
                }

                if (!urlParts[0].EndsWith("/ws/webservice.asmx"))
                {
                    urlParts[0] += "/ws/webservice.asmx";
                }

                Settings.Url = string.Join("?", urlParts);

                pingResult = await WebServiceHelper.Execute<PingResult>("PING", executeParameters: executeParameters).ConfigureAwait(false);
                if (pingResult != null && pingResult.Result)
                {
                    LogHelper.WriteToLog("CheckConnection", "URL - " + Settings.Url, "Success");
                    isCorrect = true;
                    fullWebServiceUrl = Settings.Url;
                }
                else
                {
                    LogHelper.WriteToLog("CheckConnection", "URL - " + Settings.Url, "Fail");
                    if (!webServiceUrl.StartsWith("https://"))
                    {
                        Settings.Url = Settings.Url.Replace("https", "http");
                        pingResult = await WebServiceHelper.Execute<PingResult>("PING", executeParameters: executeParameters).ConfigureAwait(false);
                        if (pingResult != null && pingResult.Result)
                        {
                            LogHelper.WriteToLog("CheckConnection", "URL - " + Settings.Url, "Success");
                            isCorrect = true;
                            fullWebServiceUrl = Settings.Url;
                        }
                        else
                        {
                            LogHelper.WriteToLog("CheckConnection", "URL - " + Settings.Url, "Fail");
                        }
                    }
                }
            }
            if (showLoading)
            {
                loading?.Hide();
            }

            if (isCorrect)
            {
                return fullWebServiceUrl;
            }

            // Reachability is read again here, so the logged and shown message reflects the
            // network state after the attempts.
            Settings.Url = previousUrl;
            Settings.UseClientCertificate = previousUseCertificate;
            LogHelper.WriteToLog("CheckConnection", ApplicationBase.IsNetworkReachable ? "Unable connect to server" : "Cannot check connection");
            UserDialogs.Instance.Toast(ApplicationBase.IsNetworkReachable
                ? Resources.UnableConnectToServer + " " + webServiceUrl
                : Resources.CannotCheckConnection);
            return null;
        }

        /// <summary>
        /// Uses the stored file-key name and certification center; with a hardware key configured
        /// it only shows an alert and returns null.
        /// </summary>
        public static async Task<string> EstablishSecureConnection(string url)
        {
            if (!EUSignStandardCommon.Helpers.EUSettings.UseHardwareKey)
            {
                string result = await ConnectionHelper.EstablishSecureConnection(EUSignStandardCommon.Helpers.EUSettings.PrivateKeyName, EUSignStandardCommon.Helpers.EUSettings.CertificationCenter, url);
                return result;
            }
            UserDialogs.Instance.Alert(Resources.ReconnectHardwareKeyAndSpecify);
            return null;
        }

        public static async Task<string> EstablishSecureConnection(
            string keyName,
            EUSignStandardCommon.Model.KCC certificateCenter,
            string url)
        {
            // Only an entry of Settings.Urls whose FullWebServiceUrl equals url exactly and is
            // marked IsSecure can be tunneled; otherwise null is returned without a message.
            var webServiceUrls = Settings.Urls;
            var wsUrl = webServiceUrls.FirstOrDefault(u => u.FullWebServiceUrl == url);
            if (wsUrl != null && !wsUrl.IsSecure)
            {
                return null;
            }
            if (wsUrl == null)
            {
                return null;
            }

            // Any tunnel on the entry's recorded LocalPort is closed before a new one is opened to
            // its gateway.
            EUSignStandardCommon.SignatureManager.SecurityDisconnect(wsUrl.LocalPort);
            var connectionResult = await EUSignStandardCommon.SignatureManager.SecurityConnect(
                keyName,
                certificateCenter,
                wsUrl.Title,
                wsUrl.GatewayAddress,
                wsUrl.GatewayPort);

            if (!connectionResult.Success)
            {
                UserDialogs.Instance.Alert(connectionResult.Error);
                return null;
            }
            // The tunneled address is url with its port replaced by the local port from
            // SecurityConnect; CheckConnection verifies it without a dialog or certificate and, on
            // success, has already set Settings.Url.
            UriBuilder uri = new UriBuilder(url) { Port = connectionResult.LocalPort };
            var securedUrl = await CheckConnection(uri.ToString());

            if (string.IsNullOrEmpty(securedUrl))
            {
                return null;
            }

            // The entry's FullWebServiceUrl becomes the tunneled address, so later lookups must
            // use that form; the entry was changed inside the list read above, and that list is
            // assigned back to Settings.Urls.
            Settings.Url = wsUrl.FullWebServiceUrl = securedUrl;
            wsUrl.LocalPort = connectionResult.LocalPort;
            wsUrl.CertificationCenter = certificateCenter;
            wsUrl.FileKeyName = keyName;
            Settings.Urls = webServiceUrls;

            return securedUrl;
        }

        /// <summary>
        /// Probes the host's TCP port first, then makes up to three PING attempts, blocking on each
        /// with AsyncHelpers.RunSync and passing the candidate as CustomUrl. After the network
        /// check, every failure is reported as WrongUrl.
        /// </summary>
        public static async Task<PingStatus> Ping(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return PingStatus.WrongUrl;
            }

            if (!ApplicationBase.IsNetworkReachable)
            {
                return PingStatus.NoNetworkConnection;
            }

            bool isHttpsRequested = url.StartsWith("https://");
            string urlWithoutParameters = url.Split('?')[0];

            urlWithoutParameters = urlWithoutParameters.Replace("https://", string.Empty).Replace("http://", string.Empty).Split('/')[0];
            var hostPost = urlWithoutParameters.Split(':');
            if (hostPost.Length == 1)
            {
                // With no explicit port, port 443 is probed for https and port 80 otherwise, with a 5000 ms timeout.
                var isOnline = await CrossConnectivity.Current.IsRemoteReachable(urlWithoutParameters, isHttpsRequested ? 443 : 80, 5000);

                if (!isOnline)
                {
                    return PingStatus.WrongUrl;
                }
            }
            else
            {
                var isOnline = await CrossConnectivity.Current.IsRemoteReachable(hostPost[0], int.Parse(hostPost[1]), 5000);

                if (!isOnline)
                {
                    return PingStatus.WrongUrl;
                }
            }

            var pingResult = new PingResult();
            AsyncHelpers.RunSync(async () => pingResult = await WebServiceHelper.Execute<PingResult>(
                "PING",
                executeParameters: new ExecuteParameters
                {
                    IsAnonymous = true,
                    CustomUrl = url
                }));

            bool result = pingResult != null && pingResult.Result;
            if (result)
            {
                return PingStatus.Success;
            }

            // Same normalisation as in CheckConnection, applied only to the local url.
            string[] urlParts = url.Split('?');
            if (!urlParts[0].StartsWith("https://") && !urlParts[0].StartsWith("http://"))
            {
                urlParts[0] = "https://" + urlParts[0];
            }

            if (!urlParts[0].EndsWith("/ws/webservice.asmx"))
            {
                urlParts[0] += "/ws/webservice.asmx";
            }

            url = string.Join("?", urlParts);

            AsyncHelpers.RunSync(async () => pingResult = await WebServiceHelper.Execute<PingResult>(
                "PING",
                executeParameters: new ExecuteParameters
                {
                    IsAnonymous = true,
                    CustomUrl = url
                }));


            result = pingResult != null && pingResult.Result;
            if (result)
            {
                return PingStatus.Success;
            }

            if (isHttpsRequested)
            {
                return PingStatus.WrongUrl;
            }

            url = url.Replace("https", "http");
            AsyncHelpers.RunSync(async () => pingResult = await WebServiceHelper.Execute<PingResult>(
                "PING",
                executeParameters: new ExecuteParameters
                {
                    IsAnonymous = true,
                    CustomUrl = url
                }));

            result = pingResult != null && pingResult.Result;
            return result ? PingStatus.Success : PingStatus.WrongUrl;
        }

        /// <summary>
        /// Reply of PING; only Result is read, and a null reply counts as failure.
        /// </summary>
        private class PingResult
        {
            public bool Result { get; set; }
        }
    }
}
