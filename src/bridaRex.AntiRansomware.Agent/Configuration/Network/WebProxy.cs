/*
 * Enums for the proxy authorization choice and the proxy source. Each member carries a
 * human-readable Description for display.
 */
using System.ComponentModel;

namespace bridaRex.AntiRansomware.Agent.Configuration.Network;

public enum enAuthorizationType
{
    [Description("Standard access data")] StandardAccessData,
    [Description("Standard network access data")] StandardNetworkAccessData,
    [Description("Use custom credentials")] UserNamePassword
}

public enum enProxySource
{
    [Description("No Proxy")] None,
    [Description("Use system proxy settings")] SystemProxySettings,
    [Description("Manually enter proxy settings")] ManualProxySettings
}
