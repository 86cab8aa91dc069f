using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

// The registry stand-in, the task table and the environment are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvoTia.Tests;

/// <summary>
/// The machine the tests run on: the in-memory registry from stubs/RegistryKey.cs, and the task
/// table that stubs/schtasks.exe keeps, put first on PATH.
/// </summary>
internal static class Machine
{
    public static readonly string TaskTable = Path.Combine(Path.GetTempPath(), $"lanvotia-tasks-{Guid.NewGuid():N}.csv");

    static Machine()
    {
        var stubs = Path.Combine(AppContext.BaseDirectory, "stubs");
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("SCHTASKS_TABLE", TaskTable);
    }

    /// <summary>Writes the task table in schtasks' CSV rows, each task with its status.</summary>
    public static void Tasks(params (string path, string status)[] tasks) =>
        File.WriteAllLines(TaskTable, tasks.Select(t => $"\"{t.path}\",\"N/A\",\"{t.status}\""));

    public static void Set(RegistryHive hive, string path, string name, object value)
    {
        using var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        using var key = root.CreateSubKey(path);
        key.SetValue(name, value);
    }

    /// <summary>The value, or null when it or its key isn't there.</summary>
    public static object? Get(RegistryHive hive, string path, string name)
    {
        using var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        using var key = root.OpenSubKey(path, false);
        return key?.GetValue(name);
    }

    public static bool KeyExists(RegistryHive hive, string path)
    {
        using var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        using var key = root.OpenSubKey(path, false);
        return key != null;
    }
}
