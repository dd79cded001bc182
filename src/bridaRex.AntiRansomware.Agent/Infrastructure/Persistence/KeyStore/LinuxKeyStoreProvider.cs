namespace bridaRex.AntiRansomware.Agent.Infrastructure.Persistence.KeyStore;
using bridaRex.AntiRansomware.Agent.Infrastructure.Presistance;

using Microsoft.Win32;

/// <summary>
/// Key store provider for Linux. Values are not persisted.
/// </summary>
public class LinuxKeyStoreProvider : IKeystoreProvider
{
    /// <summary>
    /// Does nothing on Linux
    /// </summary>
    /// <param name="keyName"></param>
    /// <param name="valueName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public void SetValue(string keyName, string valueName, object value)
    {
    }

    /// <summary>
    /// Returns the default value
    /// </summary>
    /// <param name="keyName"></param>
    /// <param name="valueName"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public object GetValue(string keyName, string valueName, object defaultValue = null)
    {
        // Nothing is stored on Linux, so this always returns the caller's default.
        return defaultValue;
    }
}
