/*
 * Runs WingetService against the winget in the repository's stubs folder, placed first on PATH.
 * WINGET_STUB_LIST names the file of tab-separated rows that this winget is expected to print as
 * its table. The cases cover sorting rows by source, winget missing from PATH, and a failed run
 * with no table.
 */
using WingetReinstallTool.Models;
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class WingetServiceTests
{
    [Fact]
    public async Task ScanSortsRowsBySourceAndKeepsIdsWholeAfterWideNames()
    {
        using var env = new TestEnvironment();
        var list = Path.Combine(env.Root, "list.tsv");
        File.WriteAllLines(list, new[]
        {
            "Git\tGit.Git\t2.45.0\twinget",
            "日本語エディタ\tJapanese.Editor\t1.0\twinget",
            "Calculator\t9WZDNCRFHVN5\t11.2\tmsstore",
            "Old Tool\tARP\\Machine\\X64\\OldTool\t1.0\t",
            "Long Name\tVery.Long.Package…\t1.0\twinget",
        });
        env.Set("WINGET_STUB_LIST", list);
        // Prepending the stubs folder puts its winget ahead of any real one on the machine.
        env.Set("PATH", TestEnvironment.StubsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        var withoutStore = await new WingetService().GetWingetCompatibleAppsAsync(false);
        var withStore = await new WingetService().GetWingetCompatibleAppsAsync(true);

        Assert.Equal(new[] { "Git|Git.Git|winget", "日本語エディタ|Japanese.Editor|winget" }, Rows(withoutStore.Compatible));
        Assert.All(withoutStore.Compatible, a => Assert.Equal(RestoreProvider.WinGet, a.Provider));
        Assert.Equal(
            new[] { "Calculator|9WZDNCRFHVN5|msstore", "Old Tool|ARP\\Machine\\X64\\OldTool|", "Long Name|Very.Long.Package…|winget" },
            Rows(withoutStore.Unsupported));
        // Unsupported apps keep a null Provider, since only restorable rows are given WinGet.
        Assert.All(withoutStore.Unsupported, a => Assert.Null(a.Provider));
        // With includeMsStore true, the msstore row moves to Compatible, leaving two unsupported
        // rows.
        Assert.Contains("Calculator|9WZDNCRFHVN5|msstore", Rows(withStore.Compatible));
        Assert.Equal(2, withStore.Unsupported.Count);
    }

    [Fact]
    public async Task ScanWithoutWingetOnPathThrowsWingetNotFound()
    {
        using var env = new TestEnvironment();
        // PATH holds only the empty temp folder, so starting winget throws Win32Exception, which
        // the service turns into WingetNotFoundException.
        env.Set("PATH", env.Root);

        await Assert.ThrowsAsync<WingetNotFoundException>(() => new WingetService().GetWingetCompatibleAppsAsync(false));
    }

    [Fact]
    public async Task FailedRunWithoutATableThrowsWingetsMessage()
    {
        using var env = new TestEnvironment();
        // With WINGET_STUB_LIST cleared, winget is expected to fail without printing a table, and
        // its message must reach the InvalidOperationException.
        env.Set("WINGET_STUB_LIST", null);
        env.Set("PATH", TestEnvironment.StubsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => new WingetService().GetWingetCompatibleAppsAsync(false));
        Assert.Contains("WINGET_STUB_LIST", error.Message);
    }

    private static string[] Rows(List<AppInfo> apps) => apps.Select(a => $"{a.Name}|{a.Id}|{a.Source}").ToArray();
}
