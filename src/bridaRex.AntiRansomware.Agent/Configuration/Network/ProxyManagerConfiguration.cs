/*
 * Describes how proxy access is configured and is shaped for property-grid editing: the class
 * expands as a nested object, and setting the authorization type can switch whether the
 * credentials property is browsable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using bridaRex.AntiRansomware.Agent.Attributes;

namespace bridaRex.AntiRansomware.Agent.Configuration.Network;

[TypeConverter(typeof(ExpandableObjectConverter))]
public class ProxyManagerConfiguration
{
    public enProxySource ProxyType { get; set; } = enProxySource.None;

    public bool BypassLocalhost { get; set; }

    public string Addresse { get; set; } = null;

    public enAuthorizationType AuthorizationType
    {
        get => authorizationType;
        set
        {
            authorizationType = value;

            // This only acts when ProxyCredentials carries a Browsable attribute in code. It then
            // uses reflection to rewrite the private flag on the attribute that TypeDescriptor
            // reports, so the flag is true only for custom credentials combined with manual proxy
            // settings. ProxyType is read at this point, so setting ProxyType afterwards leaves
            // the flag stale.
            PropertyInfo pi = GetType().GetProperty("ProxyCredentials");
            var browsable = pi.GetCustomAttribute<BrowsableAttribute>();

            if (browsable != null)
            {
                var att = TypeDescriptor.GetProperties(GetType())[pi.Name].Attributes[typeof(BrowsableAttribute)];
                att.GetType().
                    GetField("Browsable", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase).
                    SetValue(att, value == enAuthorizationType.UserNamePassword &&
                                  ProxyType == enProxySource.ManualProxySettings);
            }
        }
    }

    [Encrypted]
    public ProxyCredentials ProxyCredentials { get; set; }
    
    public List<string> BypassList { get; set; } = new List<string>();
    /// <summary>
    /// Backing field for AuthorizationType. Its initial value bypasses the setter, so constructing
    /// an object never touches the Browsable flag.
    /// </summary>
    private enAuthorizationType authorizationType = enAuthorizationType.StandardAccessData;
    
    /// <summary>
    /// Returns the enum member name, e.g. "None", which an expandable grid row shows while
    /// collapsed.
    /// </summary>
    public override string ToString()
    {
        return ProxyType.ToString();
    }
}
