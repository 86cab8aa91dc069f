// Stand-in for Windows' registry, for the tests on Linux: an in-memory Microsoft.Win32.RegistryKey
// with only the members that LanvoTia.Services.SystemAccess calls. It is compiled into the test
// project only, where it takes the place of the framework's type, and never into src/.
using System;
using System.Collections.Generic;

namespace Microsoft.Win32;

public sealed class RegistryKey : IDisposable
{
    /// <summary>Every key that exists, by hive and path, with its values. Paths ignore case.</summary>
    private static readonly Dictionary<string, Dictionary<string, object>> Keys = new(StringComparer.OrdinalIgnoreCase);

    private readonly string _path;
    private readonly bool _writable;

    private RegistryKey(string path, bool writable)
    {
        _path = path;
        _writable = writable;
    }

    public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => new(hKey.ToString(), true);

    public RegistryKey? OpenSubKey(string name, bool writable)
    {
        var path = _path + "\\" + name;
        return Keys.ContainsKey(path) ? new RegistryKey(path, writable) : null;
    }

    public RegistryKey CreateSubKey(string subkey)
    {
        var path = _path + "\\" + subkey;
        if (!Keys.ContainsKey(path)) Keys[path] = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        return new RegistryKey(path, true);
    }

    public object? GetValue(string? name) => Keys[_path].TryGetValue(name ?? "", out var value) ? value : null;

    public void SetValue(string? name, object value)
    {
        if (!_writable) throw new UnauthorizedAccessException("Cannot write to the registry key.");
        Keys[_path][name ?? ""] = value;
    }

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        if (!_writable) throw new UnauthorizedAccessException("Cannot write to the registry key.");
        if (!Keys[_path].Remove(name) && throwOnMissingValue) throw new ArgumentException("No value exists with that name.");
    }

    public void Dispose() { }
}
