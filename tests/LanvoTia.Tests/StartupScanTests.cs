using System.Linq;
using LanvoTia.Services;
using Xunit;
using static Microsoft.Win32.RegistryHive;

namespace LanvoTia.Tests;

public class StartupScanTests
{
    [Fact]
    public void ScanKeepsWhatThisSystemHasAndReadsWhatIsOn()
    {
        Machine.Set(LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", 0);
        // One of the two values of this tweak.
        Machine.Set(LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\Windows Error Reporting", "Disabled", 1);
        // The int 1 where the tweak writes the string "1".
        Machine.Set(CurrentUser, "Environment", "DOTNET_CLI_TELEMETRY_OPTOUT", 1);
        Machine.Set(LocalMachine, @"SYSTEM\CurrentControlSet\Services\DiagTrack", "Start", 2);
        Machine.Tasks(
            (@"\Microsoft\Windows\Application Experience\ProgramDataUpdater", "Disabled"),
            (@"\Microsoft\Windows\Application Experience\StartupAppTask", "Ready"),
            (@"\Microsoft\Office\OfficeTelemetryAgentLogOn", "Ready"));

        // As Window_Loaded does it.
        SystemAccess.LoadTasks();
        var all = Catalog.Build();
        foreach (var t in all) t.Refresh();
        var shown = all.Where(t => t.IsApplicable).ToDictionary(t => t.Title);

        Assert.Equal(544, all.Count);
        Assert.Equal(all.Count, all.Select(t => t.Id).Distinct().Count());

        Assert.True(shown["Set Windows telemetry to the minimum"].IsOn);
        Assert.False(shown["Disable Windows Error Reporting"].IsOn);
        Assert.False(shown["Disable .NET CLI telemetry"].IsOn);
        Assert.False(shown["Never ask for feedback"].IsOn);

        Assert.False(shown["Stop the Connected User Experiences and Telemetry service"].IsOn);
        Assert.DoesNotContain("Stop the NVIDIA Telemetry Container", shown.Keys);

        Assert.True(shown["Disable the Program Data Updater"].IsOn);
        Assert.False(shown["Disable the Startup App task"].IsOn);
        Assert.DoesNotContain("Disable the Compatibility Appraiser", shown.Keys);
        // Only one of its two tasks is there.
        Assert.DoesNotContain("Disable the legacy Office telemetry agent tasks", shown.Keys);
    }
}
