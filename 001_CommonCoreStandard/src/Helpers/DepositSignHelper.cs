/*
 * Client for a DepositSign HTTP JSON service under Settings.DepositSignUrl: log in, list keys,
 * sign a file and read signature information. All four calls share one lazily created HttpClient,
 * and its default Authorization header is shared state: Authenticate clears it, and the other
 * three set a Bearer token from Settings.DepositSignToken before sending. Each reports an error
 * status, a non-JSON reply or malformed JSON through ErrorMessage taken from Resources rather than
 * an exception, and sets Success only after a successful parse.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Common.CoreStandard.Model;
using Common.CoreStandard.Properties;
using Newtonsoft.Json;

namespace Common.CoreStandard.Helpers
{
    public class DepositSignHelper
    {
        /// <summary>
        /// Created on first use of HttpClient and then kept for every later call.
        /// </summary>
        private static HttpClient _httpClient;
        /// <summary>
        /// Read from Settings on every access, so a changed DepositSignUrl applies to the next
        /// request.
        /// </summary>
        public static string DefaultPath => Settings.DepositSignUrl;

        public static HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient();
                }
                return _httpClient;
            }
        }

        /// <summary>
        /// Posts the credentials to /auth/login/ without an Authorization header. A JSON reply
        /// becomes the returned object, so its fields come from the body; the call does not write
        /// the token into Settings.
        /// </summary>
        public static async Task<DepositSignAuthResult> Authenticate(DepositSignAuthModel depositSignAuthModel)
        {
            DepositSignAuthResult authResult = new DepositSignAuthResult();
            var strJson = JsonConvert.SerializeObject(depositSignAuthModel);
            var json = new StringContent(strJson, Encoding.UTF8, "application/json");
            if (HttpClient.DefaultRequestHeaders.Authorization != null)
            {
                HttpClient.DefaultRequestHeaders.Authorization = null;
            }
            var response = await HttpClient.PostAsync(DefaultPath + "/auth/login/", json);
            if (response == null || !response.IsSuccessStatusCode)
            {
                authResult.ErrorMessage = Resources.DepositSignFailedToAuth;

                return authResult;
            }
            // Only an application/json reply is parsed; any other media type gives the same error
            // as an HTTP failure. On JsonException the original empty result is returned, since
            // the assignment never happened.
            if (response.Content != null && response.Content.Headers.ContentType.MediaType == "application/json")
            {
                var result = await response.Content.ReadAsStringAsync();
                try
                {
                    authResult = JsonConvert.DeserializeObject<DepositSignAuthResult>(result);
                }
                catch (JsonException)
                {
                    authResult.ErrorMessage = Resources.DepositSignFailedToAuth;

                    return authResult;
                }
                authResult.Success = true;

                return authResult;
            }
            authResult.ErrorMessage = Resources.DepositSignFailedToAuth;

            return authResult;
        }

        /// <summary>
        /// GETs /keys/ with the Bearer token read from Settings at call time; the parsed list goes
        /// into KeysInfo of the result created here rather than replacing it.
        /// </summary>
        public static async Task<DepositSignGetKeysRequestResult> GetKeys()
        {
            DepositSignGetKeysRequestResult getKeysRequestResult = new DepositSignGetKeysRequestResult();
            // Setting the default header affects every later request through the shared client
            // until another call changes or clears it.
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.DepositSignToken);

            var response = await HttpClient.GetAsync(DefaultPath + "/keys/");
            if (response == null || !response.IsSuccessStatusCode)
            {
                getKeysRequestResult.ErrorMessage = Resources.DepositSignFailedGetKeys;

                return getKeysRequestResult;
            }
            if (response != null && response.Content.Headers.ContentType.MediaType == "application/json")
            {
                var result = await response.Content.ReadAsStringAsync();
                try
                {
                    getKeysRequestResult.KeysInfo = JsonConvert.DeserializeObject<System.Collections.Generic.List<KeyInfo>>(result);
                }
                catch (JsonException)
                {
                    getKeysRequestResult.ErrorMessage = Resources.DepositSignFailedGetKeys;

                    return getKeysRequestResult;
                }
                getKeysRequestResult.Success = true;

                return getKeysRequestResult;
            }
            getKeysRequestResult.ErrorMessage = Resources.DepositSignFailedGetKeys;

            return getKeysRequestResult;
        }

        /// <summary>
        /// Posts the serialised model to /sign/file/; on a JSON reply the deserialised object
        /// replaces the local result, and Success is set on it after parsing.
        /// </summary>
        public static async Task<DepositSignSignatureResult> SignFile(DepositSignModel depositSignModel)
        {
            DepositSignSignatureResult depositSignSignatureResult = new DepositSignSignatureResult();
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.DepositSignToken);
            var strJson = JsonConvert.SerializeObject(depositSignModel);
            var json = new StringContent(strJson, Encoding.UTF8, "application/json");

            var response = await HttpClient.PostAsync(DefaultPath + "/sign/file/", json);
            if (response == null || !response.IsSuccessStatusCode)
            {
                depositSignSignatureResult.ErrorMessage = Resources.DepositSignFailedToSignFile;

                return depositSignSignatureResult;
            }
            if (response != null && response.Content.Headers.ContentType.MediaType == "application/json")
            {
                var result = await response.Content.ReadAsStringAsync();
                try
                {
                    depositSignSignatureResult = JsonConvert.DeserializeObject<DepositSignSignatureResult>(result);
                }
                catch (JsonException)
                {
                    depositSignSignatureResult.ErrorMessage = Resources.DepositSignFailedToSignFile;

                    return depositSignSignatureResult;
                }
                depositSignSignatureResult.Success = true;

                return depositSignSignatureResult;
            }
            depositSignSignatureResult.ErrorMessage = Resources.DepositSignFailedToSignFile;

            return depositSignSignatureResult;
        }

        /// <summary>
        /// Posts the request to /file/unsign/ and handles the reply the same way as SignFile, with
        /// the DepositSignFailedGetSignInfo message for every failure.
        /// </summary>
        public static async Task<DepositSignGetSignatureRequestResult> GetSignatureInfo(DepositSignGetSignatureRequest depositSignGetSignatureRequest)
        {
            DepositSignGetSignatureRequestResult signInfoResponseResult = new DepositSignGetSignatureRequestResult();
            HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Settings.DepositSignToken);
            var strJson = JsonConvert.SerializeObject(depositSignGetSignatureRequest);
            var json = new StringContent(strJson, Encoding.UTF8, "application/json");

            var response = await HttpClient.PostAsync(DefaultPath + "/file/unsign/", json);
            if (response == null || !response.IsSuccessStatusCode)
            {
                signInfoResponseResult.ErrorMessage = Resources.DepositSignFailedGetSignInfo;

                return signInfoResponseResult;
            }
            if (response != null && response.Content.Headers.ContentType.MediaType == "application/json")
            {
                var result = await response.Content.ReadAsStringAsync();
                try
                {
                    signInfoResponseResult = JsonConvert.DeserializeObject<DepositSignGetSignatureRequestResult>(result);
                }
                catch (JsonException)
                {
                    signInfoResponseResult.ErrorMessage = Resources.DepositSignFailedGetSignInfo;

                    return signInfoResponseResult;
                }
                signInfoResponseResult.Success = true;

                return signInfoResponseResult;
            }
            signInfoResponseResult.ErrorMessage = Resources.DepositSignFailedGetSignInfo;

            return signInfoResponseResult;
        }
    }
}
