/*
 * Builds the outbound web proxy from a ProxyManagerConfiguration and tests whether a host can be
 * reached through it. Init stores the configuration, and the Proxy property builds the proxy from
 * it the first time it is read. BuildProxy turns the proxy source into no proxy, the system proxy
 * or a manual WebProxy with the chosen credentials. CheckConnection always builds a fresh proxy
 * from the configuration it is given instead of using the cached one, then reads a whole response
 * to judge success.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Network;
using System.Net;

namespace bridaRex.AntiRansomware.Agent.Communication.Helper
{
    public class ProxyManager
    {
        private ProxyManagerConfiguration configuration;
        /// <summary>
        /// Must run before Proxy or the one-argument CheckConnection is used. Otherwise the
        /// configuration is null and BuildProxy throws when it reads ProxyType.
        /// </summary>
        public void Init(ProxyManagerConfiguration configs)
        {
            configuration = configs;
        }
        private IWebProxy _proxy = null;
        public IWebProxy Proxy
        {
            // Builds the proxy on first read and caches it, so a later Init does not replace a
            // proxy that has already been built. When BuildProxy returns null (source None),
            // nothing is cached and each read builds again.
            get => _proxy ?? (_proxy = BuildProxy(configuration));
        }

        public IWebProxy BuildProxy(ProxyManagerConfiguration _configuration)
        {
            // Any proxy source not listed here falls through to the final return null, the same as
            // None.
            switch (_configuration.ProxyType)
            {
                case enProxySource.None:
                    return null;
                case enProxySource.SystemProxySettings:
                    var systemProxy = WebRequest.GetSystemWebProxy();
                    return GetUnderlayingProxy(systemProxy);
                case enProxySource.ManualProxySettings:
                    ICredentials credentials;
                    // An authorization type not listed here gives null credentials, so the manual
                    // proxy is used without authentication.
                    switch (_configuration.AuthorizationType)
                    {
                        case enAuthorizationType.StandardAccessData:
                            credentials = CredentialCache.DefaultCredentials;
                            break;
                        case enAuthorizationType.StandardNetworkAccessData:
                            credentials = CredentialCache.DefaultNetworkCredentials;
                            break;
                        case enAuthorizationType.UserNamePassword:
                            credentials = new NetworkCredential
                            {
                                UserName = _configuration.ProxyCredentials.UserName,
                                Password = _configuration.ProxyCredentials.Password,
                                Domain = _configuration.ProxyCredentials.Domain
                            };
                            break;
                        default:
                            credentials = null;
                            break;
                    }
                    // The bypass list is copied to an array. The manual proxy's address, localhost
                    // bypass flag, bypass list and credentials all come from the configuration.
                    return new WebProxy(_configuration.Addresse, _configuration.BypassLocalhost, _configuration.BypassList.ToArray(), credentials);
            }
            return null;
        }

        Microsoft.Extensions.Logging.ILogger Logger;
      

        public (bool, string) CheckConnection(string hostAddress)
        {
            return CheckConnection(hostAddress, configuration);
        }
        /// <summary>
        /// Returns true only when the response body is non-empty. An empty body gives false with
        /// the plain failure text. Any exception gives false with the exception message appended
        /// directly after the failure text, with no separator.
        /// </summary>
        public (bool, string) CheckConnection(string hostAddress, ProxyManagerConfiguration configuration)
        {
            try
            {
                // get the webproxy
                var proxy = BuildProxy(configuration);
                // make the web request
                WebRequest request = WebRequest.Create(hostAddress);
                // set the proxy
                request.Proxy = proxy;
                // get the response
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(stream);
                        string responseContent = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(responseContent))
                        {
                            return (true, "The connection attempt was successful.");
                        }
                        return (false, "The connection could not be established.");
                    }
                }
            }
            catch (Exception ex)
            {
                return (false, "The connection could not be established." + ex.Message);
            }
        }

        /// <summary>
        /// If the runtime type name is exactly "WebProxyWrapperOpaque", reflection reads its
        /// non-public instance member "webProxy". That value is returned only when it is a field
        /// holding a WebProxy; in every other case the given proxy comes back unchanged.
        /// </summary>
        private IWebProxy GetUnderlayingProxy(IWebProxy proxy)
        {
            if (proxy.GetType().Name.Equals("WebProxyWrapperOpaque"))
            {
                var members = proxy.GetType().GetMember("webProxy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (members.Length > 0 && members[0].MemberType == System.Reflection.MemberTypes.Field)
                {
                    System.Reflection.FieldInfo field = (System.Reflection.FieldInfo)members[0];
                    var value = field.GetValue(proxy);
                    if (value != null && value is WebProxy)
                    {
                        return (WebProxy)value;
                    }
                }
            }
            return proxy;
        }
    }
}
