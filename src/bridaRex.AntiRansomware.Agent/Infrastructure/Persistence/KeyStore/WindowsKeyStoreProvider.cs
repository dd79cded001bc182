namespace bridaRex.AntiRansomware.Agent.Infrastructure.Persistence.KeyStore;

using bridaRex.AntiRansomware.Agent.Infrastructure.Presistance;

using Microsoft.Win32;

/// <summary>
/// Decorator for registry key operations. It abstracts away the windows registry key for better testabaility and caller returns
/// </summary>
public class WindowsKeyStoreProvider : IKeystoreProvider
{
    /// <summary>
    /// Set the value of the key in the registry
    /// </summary>
    /// <param name="keyName"></param>
    /// <param name="valueName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public void SetValue(string keyName, string valueName, object value)
    {
        // keyName has to start with a valid registry root such as HKEY_LOCAL_MACHINE, otherwise
        // the registry call throws.
        Registry.SetValue(keyName, valueName, value);
    }

    /// <summary>
    /// Get the value of the key in the registry
    /// </summary>
    /// <param name="keyName"></param>
    /// <param name="valueName"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public object GetValue(string keyName, string valueName, object defaultValue = null)
    {
        // The default is returned when the value is missing; null comes back when the key itself
        // does not exist.
        return Registry.GetValue(keyName, valueName, defaultValue);
    }
}
