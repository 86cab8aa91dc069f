using System;
using System.IO;
using System.Linq;
using LanvoTia.Services;
using Xunit;

namespace LanvoTia.Tests;

public class SnapshotServiceTests
{
    [Fact]
    public void ALoadedSnapshotPutsTheSavedStatesBack()
    {
        Machine.Tasks();
        SystemAccess.LoadTasks();
        var all = Catalog.Build();
        var ceip = all.Single(t => t.Title == "Disable the Customer Experience Improvement Program");
        var phoneLink = all.Single(t => t.Title == "Disable Phone Link integration");
        ceip.SetState(true);
        phoneLink.SetState(false);
        foreach (var t in all) t.Refresh();
        var file = Path.GetTempFileName();
        SnapshotService.Save(file, all);

        ceip.SetState(false);
        phoneLink.SetState(true);
        // As Load a snapshot does it: each listed tweak that differs is set back.
        var snap = SnapshotService.Load(file);
        foreach (var t in all.Where(t => snap.TryGetValue(t.Id, out var on) && on != t.IsOn)) t.SetState(snap[t.Id]);
        ceip.Refresh();
        phoneLink.Refresh();

        Assert.Equal(all.Count, snap.Count);
        Assert.True(ceip.IsOn);
        Assert.False(phoneLink.IsOn);
        File.Delete(file);
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("[true, false]")]
    [InlineData("null")]
    public void LoadThrowsOnAFileThatIsNotASnapshot(string text)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, text);

        Assert.ThrowsAny<Exception>(() => SnapshotService.Load(file));
        File.Delete(file);
    }

    [Fact]
    public void AutoBackupSavesIntoTheBackupsFolder()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);

        var path = SnapshotService.AutoBackup(Catalog.Build());

        Assert.Equal(Path.Combine(data, "LanvoTia", "Backups"), Path.GetDirectoryName(path));
        Assert.Equal(544, SnapshotService.Load(path).Count);
        Directory.Delete(data, true);
    }
}
