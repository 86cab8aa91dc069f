using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using LanvoTia.Models;

namespace LanvoTia.Services;

/// <summary>
/// Snapshots: a JSON object of each tweak's Id and whether it is on.
/// </summary>
public static class SnapshotService
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>Where automatic backups go: LanvoTia\Backups under the local application data.</summary>
    public static string BackupFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanvoTia", "Backups");

    public static void Save(string fileName, IEnumerable<Tweak> tweaks) =>
        File.WriteAllText(fileName, JsonSerializer.Serialize(tweaks.ToDictionary(t => t.Id, t => t.IsOn), Options));

    /// <summary>Reads a snapshot. A file that isn't one throws.</summary>
    public static Dictionary<string, bool> Load(string fileName) =>
        JsonSerializer.Deserialize<Dictionary<string, bool>>(File.ReadAllText(fileName))
        ?? throw new InvalidDataException("The file holds no settings.");

    /// <summary>Saves a snapshot into BackupFolder, named by the time, and returns its path.</summary>
    public static string AutoBackup(IEnumerable<Tweak> tweaks)
    {
        Directory.CreateDirectory(BackupFolder);
        var path = Path.Combine(BackupFolder, $"LanvoTia-backup-{DateTime.Now:yyyyMMdd-HHmmss}.json");
        Save(path, tweaks);
        return path;
    }
}
