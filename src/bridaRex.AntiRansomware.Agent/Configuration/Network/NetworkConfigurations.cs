/*
 * Pairs a server endpoint string with proxy manager settings.
 */
using bridaRex.AntiRansomware.Agent.Attributes;

namespace bridaRex.AntiRansomware.Agent.Configuration.Network;

public class NetworkConfigurations
{
    public string ServerEndpoint { get; set; }
    public ProxyManagerConfiguration Proxy { get; set; }
}
