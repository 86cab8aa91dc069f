using System;
using System.Diagnostics;
using System.Linq;
using LanvoTia.Services;
using Xunit;

namespace LanvoTia.Tests;

public class SystemAccessTests
{
    [Fact]
    public void RunReturnsTheExitCodeWithAllThatWasPrinted()
    {
        var (code, output) = SystemAccess.Run("sh", "-c \"echo out; echo err >&2; exit 3\"", 10_000);

        Assert.Equal(3, code);
        Assert.Contains("out", output);
        Assert.Contains("err", output);
        Assert.ThrowsAny<Exception>(() => SystemAccess.Run("no-such-program-here", "", 10_000));
    }

    [Fact]
    public void RunKillsAProgramThatOutlastsItsTimeOut()
    {
        var watch = Stopwatch.StartNew();
        var (code, _) = SystemAccess.Run("sleep", "30", 300);

        Assert.NotEqual(0, code);
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void AFailedTaskChangeComesOutOfSetState()
    {
        Machine.Tasks((@"\Microsoft\Windows\WDI\ResolutionHost", "Ready"));
        SystemAccess.LoadTasks();
        var tweak = Catalog.Build().Single(t => t.Title == "Disable the diagnostic resolution host");
        tweak.Refresh();
        Assert.True(tweak.IsApplicable);
        // The task is gone from Task Scheduler since the scan.
        Machine.Tasks();

        var error = Assert.Throws<InvalidOperationException>(() => tweak.SetState(true));
        Assert.Contains("cannot find", error.Message);
        Assert.False(tweak.IsOn);
    }
}
