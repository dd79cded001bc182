// Stand-in for the Windows registry types in Microsoft.Win32 (Registry, RegistryKey, RegistryHive,
// RegistryView). On Linux the framework's own types throw PlatformNotSupportedException; this file
// is compiled from source into the agent (NoWarn CS0436) so its types take their place.
//
// How it works: the registry lives in a folder named by the environment variable ARW_REGISTRY_PATH
// (when unset, ~/.arw-registry). Each hive is a directory named like HKEY_LOCAL_MACHINE, each key
// is a subdirectory (a backslash-separated key path maps to nested directories), and each value is
// a plain text file named after the value that holds its text: value.ToString(), so booleans are
// stored as True/False. The default value (name "") is the file "(Default)". A file's text is
// returned exactly as stored, so write it without a trailing newline, e.g.
//     mkdir -p "$ARW_REGISTRY_PATH/HKEY_LOCAL_MACHINE/SOFTWARE/bridaRex/ARW"
//     printf 'http://127.0.0.1:5080' > "$ARW_REGISTRY_PATH/HKEY_LOCAL_MACHINE/SOFTWARE/bridaRex/ARW/URI"
// Key and value names are case-insensitive as in Windows: an existing directory or file is matched
// ignoring case, a new one is created with the name given. The 32- and 64-bit views share one store.
// Values always come back as strings. Names containing '/' (or the names "." and "..") are refused,
// since they cannot map to a single directory or file.

using System;
using System.IO;
using System.Linq;

namespace Microsoft.Win32;

public enum RegistryHive
{
    ClassesRoot = unchecked((int)0x80000000),
    CurrentUser = unchecked((int)0x80000001),
    LocalMachine = unchecked((int)0x80000002),
    Users = unchecked((int)0x80000003),
    CurrentConfig = unchecked((int)0x80000005),
}

public enum RegistryView
{
    Default = 0,
    Registry64 = 0x100,
    Registry32 = 0x200,
}

public static class Registry
{
    public static RegistryKey ClassesRoot => RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);

    public static RegistryKey LocalMachine => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

    // keyName starts with a hive name, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\bridaRex\ARW.
    // The key is created when missing.
    public static void SetValue(string keyName, string valueName, object value)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));
        using var baseKey = BaseKeyOf(keyName, out var subKeyName);
        using var key = baseKey.CreateSubKey(subKeyName);
        key.SetValue(valueName, value);
    }

    // Returns null when the key does not exist, defaultValue when the value does not.
    public static object GetValue(string keyName, string valueName, object defaultValue)
    {
        using var baseKey = BaseKeyOf(keyName, out var subKeyName);
        using var key = baseKey.OpenSubKey(subKeyName);
        return key?.GetValue(valueName, defaultValue);
    }

    private static RegistryKey BaseKeyOf(string keyName, out string subKeyName)
    {
        if (keyName == null)
            throw new ArgumentNullException(nameof(keyName));
        var separator = keyName.IndexOf('\\');
        var hiveName = separator < 0 ? keyName : keyName.Substring(0, separator);
        subKeyName = separator < 0 ? "" : keyName.Substring(separator + 1);
        foreach (var hive in Enum.GetValues<RegistryHive>())
        {
            if (string.Equals(RegistryKey.HiveDirectoryName(hive), hiveName, StringComparison.OrdinalIgnoreCase))
                return RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        }
        throw new ArgumentException($"Registry key name must start with a valid base key name: {keyName}", nameof(keyName));
    }
}

public sealed class RegistryKey : IDisposable
{
    private const string DefaultValueFileName = "(Default)";

    // Directory of this key; it may not exist yet for a base key nobody has written to.
    private readonly string _directory;
    private readonly bool _isBaseKey;
    private readonly bool _writable;
    private bool _disposed;

    private RegistryKey(string directory, bool isBaseKey, bool writable)
    {
        _directory = directory;
        _isBaseKey = isBaseKey;
        _writable = writable;
    }

    public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
    {
        if (!Enum.IsDefined(hKey))
            throw new ArgumentException($"Invalid registry hive: {hKey}", nameof(hKey));
        if (!Enum.IsDefined(view))
            throw new ArgumentException($"Invalid registry view: {view}", nameof(view));
        var root = StoreRoot();
        var directory = FindEntry(root, HiveDirectoryName(hKey), directories: true) ?? Path.Combine(root, HiveDirectoryName(hKey));
        return new RegistryKey(directory, isBaseKey: true, writable: true);
    }

    // Opens the key read-only; returns null when it does not exist.
    public RegistryKey OpenSubKey(string name)
    {
        var directory = FindKeyDirectory(name);
        return directory == null ? null : new RegistryKey(directory, isBaseKey: false, writable: false);
    }

    // Opens the key for writing, creating it and any missing parent keys.
    public RegistryKey CreateSubKey(string subkey)
    {
        CheckWritable();
        var segments = KeySegments(subkey);
        var directory = _directory;
        foreach (var segment in segments)
        {
            directory = FindEntry(directory, segment, directories: true) ?? Path.Combine(directory, segment);
            Directory.CreateDirectory(directory);
        }
        return new RegistryKey(directory, isBaseKey: _isBaseKey && segments.Length == 0, writable: true);
    }

    // Deletes a key that has no subkeys, with its values.
    public void DeleteSubKey(string subkey)
    {
        CheckWritable();
        if (KeySegments(subkey).Length == 0)
            throw new ArgumentException("Cannot delete a registry hive's subtree.", nameof(subkey));
        var directory = FindKeyDirectory(subkey);
        if (directory == null)
            throw new ArgumentException($"Cannot delete a subkey tree because the subkey does not exist: {subkey}", nameof(subkey));
        if (Directory.EnumerateDirectories(directory).Any())
            throw new InvalidOperationException("Registry key has subkeys and recursive removes are not supported by this method.");
        foreach (var file in Directory.EnumerateFiles(directory))
            File.Delete(file);
        Directory.Delete(directory);
    }

    public void SetValue(string name, object value)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));
        CheckWritable();
        if (_isBaseKey)
            Directory.CreateDirectory(_directory);
        else if (!Directory.Exists(_directory))
            throw new IOException("Illegal operation attempted on a registry key that has been marked for deletion.");
        var fileName = ValueFileName(name);
        var path = FindEntry(_directory, fileName, directories: false) ?? Path.Combine(_directory, fileName);
        File.WriteAllText(path, value.ToString());
    }

    public object GetValue(string name) => GetValue(name, null);

    public object GetValue(string name, object defaultValue)
    {
        CheckOpen();
        if (!Directory.Exists(_directory))
            return defaultValue;
        var path = FindEntry(_directory, ValueFileName(name), directories: false);
        if (path == null)
            return defaultValue;
        try
        {
            return File.ReadAllText(path);
        }
        catch (FileNotFoundException)
        {
            return defaultValue;
        }
    }

    public void Dispose() => _disposed = true;

    internal static string HiveDirectoryName(RegistryHive hive) => hive switch
    {
        RegistryHive.ClassesRoot => "HKEY_CLASSES_ROOT",
        RegistryHive.CurrentUser => "HKEY_CURRENT_USER",
        RegistryHive.LocalMachine => "HKEY_LOCAL_MACHINE",
        RegistryHive.Users => "HKEY_USERS",
        RegistryHive.CurrentConfig => "HKEY_CURRENT_CONFIG",
        _ => throw new ArgumentException($"Invalid registry hive: {hive}", nameof(hive)),
    };

    private static string StoreRoot()
    {
        var root = Environment.GetEnvironmentVariable("ARW_REGISTRY_PATH");
        if (string.IsNullOrEmpty(root))
            root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".arw-registry");
        return root;
    }

    // Directory of the subkey at the given path below this key, or null when any part is missing.
    // An empty path names this key itself; a base key always exists, even before its directory does.
    private string FindKeyDirectory(string name)
    {
        CheckOpen();
        var segments = KeySegments(name);
        if (segments.Length == 0)
            return _isBaseKey || Directory.Exists(_directory) ? _directory : null;
        var directory = _directory;
        foreach (var segment in segments)
        {
            directory = FindEntry(directory, segment, directories: true);
            if (directory == null)
                return null;
        }
        return directory;
    }

    // The entry of the directory whose name equals name: the exact name first, then ignoring case.
    private static string FindEntry(string directory, string name, bool directories)
    {
        var exact = Path.Combine(directory, name);
        if (directories ? Directory.Exists(exact) : File.Exists(exact))
            return exact;
        if (!Directory.Exists(directory))
            return null;
        var entries = directories ? Directory.EnumerateDirectories(directory) : Directory.EnumerateFiles(directory);
        return entries.FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase));
    }

    // Splits a key path on backslashes; empty parts (doubled or trailing backslashes) are dropped,
    // as Windows does.
    private static string[] KeySegments(string name)
    {
        if (name == null)
            throw new ArgumentNullException(nameof(name));
        var segments = name.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        foreach (var segment in segments)
            CheckStorableName(segment, nameof(name));
        return segments;
    }

    private static string ValueFileName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return DefaultValueFileName;
        CheckStorableName(name, nameof(name));
        return name;
    }

    private static void CheckStorableName(string name, string paramName)
    {
        if (name == "." || name == ".." || name.Contains('/') || name.Contains('\0'))
            throw new ArgumentException($"Registry name cannot be stored in this registry stand-in: {name}", paramName);
    }

    private void CheckOpen()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(RegistryKey), "Cannot access a closed registry key.");
    }

    private void CheckWritable()
    {
        CheckOpen();
        if (!_writable)
            throw new UnauthorizedAccessException("Cannot write to the registry key.");
    }
}
