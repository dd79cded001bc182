/*
 * Sends JSON POST requests to the configured server endpoint and deserializes the reply into a
 * type the caller chooses. Init stores the network settings and builds the proxy, so it should run
 * before the first post; until then an empty NetworkConfigurations is used. PostHTTPData
 * serializes the payload as UTF-8 into a request that getRequest builds, then blocks on
 * GetResponseData to read the body. Any exception inside PostHTTPData gives the type's default
 * value instead of being thrown.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using bridaRex.AntiRansomware.Agent.Configuration.Network;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace bridaRex.AntiRansomware.Agent.Communication.Helper
{
    public static class HttpHelper
    {
        static NetworkConfigurations configurations = new NetworkConfigurations();
        static ProxyManager proxyManager = new ProxyManager();
        static System.Net.IWebProxy proxy;

        public static void Init(NetworkConfigurations configs)
        {
            configurations = configs;
            proxy = proxyManager.BuildProxy(configs.Proxy);
        }

        /// <summary>
        /// Json Setting
        /// </summary>
        static JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Error = delegate (object s, Newtonsoft.Json.Serialization.ErrorEventArgs args)
            {
                // Errors with this exact HResult are left unhandled, so the conversion fails and
                // PostHTTPData returns default. Every other error is marked handled, and Json.NET
                // skips the member that caused it.
                if (args.ErrorContext.Error.HResult == -2146233088)
                {
                    return;
                }
                else
                {
                    args.ErrorContext.Handled = true;
                }

            },
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        /// <summary>
        /// PostService request with details response
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="item"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static T PostHTTPData<T>(string action, dynamic item, string token = "")
        {
            try
            {
                var req = getRequest(HttpMethod.Post, action, token, "application/json");
                Stream reqStream = req.GetRequestStream();

                string entityJson = JsonConvert.SerializeObject(item, jsonSettings);
                var encoding = new UTF8Encoding();
                var dataBytes = encoding.GetBytes(entityJson);
                reqStream.Write(dataBytes, 0, dataBytes.Length);
                reqStream.Close();

                // Blocks the calling thread until the body is read. An error status still yields
                // its body, because GetResponseData also reads the error response.
                var responseData = GetResponseData(req).GetAwaiter().GetResult();

                return JsonConvert.DeserializeObject<T>(responseData);
            }
            catch (Exception)
            {
                // Every failure collapses to default, which is null for reference types.
                return default;
            }
        }

        private static System.Net.HttpWebRequest getRequest(HttpMethod method, string action, string token, string contentType)
        {
            // The proxy is set as the process-wide default before the request is created, so it
            // also applies to other WebRequest users.
            System.Net.WebRequest.DefaultWebProxy = proxy;
            // action is resolved relative to ServerEndpoint. With base path /api/ and action items
            // the result is /api/items, while action /items replaces the path and gives /items.
            var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new Uri(new Uri(configurations.ServerEndpoint), action));
            req.KeepAlive = true;
            req.Method = method.Method;
            req.ContentType = contentType;
            if (!string.IsNullOrEmpty(token))
                req.Headers.Add("Authorization", "Bearer " + token);

            return req;
        }

        private static async Task<string> GetResponseData(System.Net.HttpWebRequest _req)
        {
            System.Net.WebResponse _resp = null;
            try
            {
                _resp = _req.GetResponse();
                var _respStream = _resp.GetResponseStream();
                var reader = new StreamReader(_respStream);
                return await reader.ReadToEndAsync();
            }
            catch (System.Net.WebException ex)
            {
                // The WebException carries the server's error response, and its body is returned
                // the same way as a success body.
                var _respStream = ex.Response.GetResponseStream();
                var reader = new StreamReader(_respStream);
                return await reader.ReadToEndAsync();
            }
        }
    }
}
