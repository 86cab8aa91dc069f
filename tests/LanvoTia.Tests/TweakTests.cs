using System;
using System.IO;
using System.Linq;
using LanvoTia.Services;
using Xunit;
using static Microsoft.Win32.RegistryHive;

namespace LanvoTia.Tests;

public class TweakTests
{
    private const string Camera = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\webcam";
    private const string AppPrivacy = @"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy";

    [Fact]
    public void SetStateWritesOnThenWritesDefaultsBackOrRemovesAndSwitchesTasks()
    {
        const string task = @"\Microsoft\Windows\Application Experience\PcaPatchDbTask";
        Machine.Tasks((task, "Ready"));
        SystemAccess.LoadTasks();
        var all = Catalog.Build();
        // A string value with "Allow" recorded as Default, and a DWORD policy value with none.
        var camera = all.Single(t => t.Title == "Block apps from using your camera");
        var patchDb = all.Single(t => t.Title == "Disable the compatibility patch database task");

        camera.SetState(true);
        Assert.Equal("Deny", Machine.Get(CurrentUser, Camera, "Value"));
        Assert.Equal(2, Machine.Get(LocalMachine, AppPrivacy, "LetAppsAccessCamera"));
        camera.Refresh();
        Assert.True(camera.IsOn);

        camera.SetState(false);
        Assert.Equal("Allow", Machine.Get(CurrentUser, Camera, "Value"));
        Assert.Null(Machine.Get(LocalMachine, AppPrivacy, "LetAppsAccessCamera"));
        camera.Refresh();
        Assert.False(camera.IsOn);

        patchDb.SetState(true);
        Assert.Contains("\"Disabled\"", File.ReadAllText(Machine.TaskTable));
        SystemAccess.LoadTasks();
        patchDb.Refresh();
        Assert.True(patchDb.IsOn);

        patchDb.SetState(false);
        Assert.Contains("\"Ready\"", File.ReadAllText(Machine.TaskTable));
        patchDb.Refresh();
        Assert.False(patchDb.IsOn);
    }

    [Fact]
    public void SetStateNeverCreatesAMissingServiceKey()
    {
        var service = Catalog.Build().Single(t => t.Title == "Stop the Network Data Usage monitor");

        Assert.Throws<InvalidOperationException>(() => service.SetState(true));
        Assert.False(Machine.KeyExists(LocalMachine, @"SYSTEM\CurrentControlSet\Services\Ndu"));
        Assert.False(service.IsOn);
    }
}
