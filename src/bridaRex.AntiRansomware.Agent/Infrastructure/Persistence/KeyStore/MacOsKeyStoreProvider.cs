namespace bridaRex.AntiRansomware.Agent.Infrastructure.Persistence.KeyStore;
using bridaRex.AntiRansomware.Agent.Infrastructure.Presistance;

using Microsoft.Win32;

/// <summary>
/// Key store provider for macOS. Values are not persisted.
/// </summary>
public class MacOsKeyStoreProvider : IKeystoreProvider
{
    /// <summary>
    /// Does nothing on macOS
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
        // Nothing is stored on macOS, so this always returns the caller's default.
        return defaultValue;
    }
}
