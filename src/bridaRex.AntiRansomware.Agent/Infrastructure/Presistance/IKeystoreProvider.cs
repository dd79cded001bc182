/*
 * Reads and writes values addressed by a key name and a value name; a read takes a caller-supplied
 * default.
 */
namespace bridaRex.AntiRansomware.Agent.Infrastructure.Presistance;

public interface IKeystoreProvider
{
    object? GetValue(string keyName, string valueName, object? defaultValue = null);
    void SetValue(string keyName, string valueName, object? value);
}
