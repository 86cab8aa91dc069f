using Microsoft.Win32;

namespace LanvoTia.Models;

public enum OpType
{
    Registry,
    ScheduledTask,
}

/// <summary>
/// One change that a tweak makes. A registry op writes On into ValueName under KeyPath in Hive;
/// a scheduled-task op disables the task whose path is KeyPath. Default is the value written back
/// when the tweak is switched off, or null where nothing is recorded and the value is removed.
/// </summary>
public sealed class Op
{
    public OpType Type { get; init; }
    public RegistryHive Hive { get; init; }
    public string KeyPath { get; init; } = "";
    public string ValueName { get; init; } = "";
    public object On { get; init; } = 0;
    public object? Default { get; init; }
    /// <summary>When set, the key must already be there: it is never created.</summary>
    public bool MustExist { get; init; }
}
