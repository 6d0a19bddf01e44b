/*
 * Tests ChocolateyService and ScoopService against folders built under a temp root.
 * ChocolateyInstall or SCOOP points at that root, so the services read it and not the machine's
 * own install. WriteNuspec and WriteScoopApp lay out the few files each service reads.
 */
using WingetReinstallTool.Models;
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class PackageProviderTests
{
    [Fact]
    public async Task ChocolateyListsEachNuspecWithTitleOrId()
    {
        using var env = new TestEnvironment();
        env.Set("ChocolateyInstall", env.Root);
        // The 7zip nuspec has no title, so its Name is expected to fall back to the id.
        WriteNuspec(env.Root, "nodejs", "<id>nodejs</id><title>Node.js</title>");
        WriteNuspec(env.Root, "7zip", "<id>7zip</id>");

        var apps = await new ChocolateyService().GetInstalledPackagesAsync();

        // Both sides are sorted because Directory.GetDirectories gives no defined order.
        Assert.Equal(new[] { "7zip|7zip", "nodejs|Node.js" }, apps.Select(a => $"{a.Id}|{a.Name}").Order());
        Assert.All(apps, a => Assert.Equal(RestoreProvider.Chocolatey, a.Provider));
    }

    [Fact]
    public async Task ScoopNamesTheBucketOutsideMainAndLeavesItselfOut()
    {
        using var env = new TestEnvironment();
        env.Set("SCOOP", env.Root);
        // The extras bucket is expected to give the id "extras/vscode" and main the bare name. The
        // scoop folder itself must be skipped.
        WriteScoopApp(env.Root, "vscode", "extras");
        WriteScoopApp(env.Root, "git", "main");
        WriteScoopApp(env.Root, "scoop", "main");

        var apps = await new ScoopService().GetInstalledPackagesAsync();

        Assert.Equal(new[] { "extras/vscode|vscode", "git|git" }, apps.Select(a => $"{a.Id}|{a.Name}").Order());
        Assert.All(apps, a => Assert.Equal(RestoreProvider.Scoop, a.Provider));
    }

    [Fact]
    public async Task MissingRootsGiveNoPackages()
    {
        using var env = new TestEnvironment();
        // Both roots name a folder that doesn't exist, so each service returns an empty list at
        // its Directory.Exists check.
        env.Set("ChocolateyInstall", Path.Combine(env.Root, "none"));
        env.Set("SCOOP", Path.Combine(env.Root, "none"));

        Assert.Empty(await new ChocolateyService().GetInstalledPackagesAsync());
        Assert.Empty(await new ScoopService().GetInstalledPackagesAsync());
    }

    private static void WriteNuspec(string root, string id, string metadata)
    {
        var dir = Directory.CreateDirectory(Path.Combine(root, "lib", id)).FullName;
        // The package element carries a namespace, which checks that elements are matched by local
        // name.
        File.WriteAllText(
            Path.Combine(dir, id + ".nuspec"),
            $"<?xml version=\"1.0\"?><package xmlns=\"http://schemas.microsoft.com/packaging/2015/06/nuspec.xsd\"><metadata>{metadata}<version>1.0</version></metadata></package>");
    }

    private static void WriteScoopApp(string root, string name, string bucket)
    {
        var dir = Directory.CreateDirectory(Path.Combine(root, "apps", name, "current")).FullName;
        File.WriteAllText(Path.Combine(dir, "install.json"), $"{{\"bucket\": \"{bucket}\", \"architecture\": \"64bit\"}}");
    }
}
