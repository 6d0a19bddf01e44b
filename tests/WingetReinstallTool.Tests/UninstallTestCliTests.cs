/*
 * Tests the uninstall-test command line. TryParse finds the flag and --output, and
 * ParseAppArguments turns provider:id[:name] arguments into apps.
 * UninstallScriptGenerator.GenerateBat then writes one uninstall line per app.
 */
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class UninstallTestCliTests
{
    [Fact]
    public void CommandLineGivesOutputPathAndOneUninstallCommandPerApp()
    {
        LocalizationService.SetLanguage("en-US");
        // The scoop argument has a third part, which the test expects as the Name. Without one,
        // the id becomes the Name.
        var request = UninstallTestCli.TryParse(new[]
        {
            "app.exe", "--generate-uninstall-test", "winget:Git.Git", "choco:nodejs", "scoop:extras/vscode:VS Code", "--output", "x.bat",
        });

        Assert.NotNull(request);
        Assert.Equal("x.bat", request.OutputPath);
        var apps = UninstallTestCli.ParseAppArguments(request.AppArguments);
        Assert.Equal(new[] { "Git.Git", "nodejs", "VS Code" }, apps.Select(a => a.Name));
        var bat = UninstallScriptGenerator.GenerateBat(apps);
        // The leading newline and four spaces pin each command to the start of an indented line,
        // not just anywhere in the text.
        Assert.Contains("\n    winget uninstall --id \"Git.Git\" --exact --silent", bat);
        Assert.Contains("\n    choco uninstall \"nodejs\" -y --no-progress", bat);
        Assert.Contains("\n    call scoop uninstall \"extras/vscode\"", bat);
        Assert.Contains("net session", bat);
    }

    [Fact]
    public void ElevationBlockOnlyWhenChocolateyIsAmongTheApps()
    {
        // With no Chocolatey app in the list, the bat is expected to contain no net session check.
        var apps = UninstallTestCli.ParseAppArguments(new[] { "winget:Git.Git", "scoop:7zip" });

        Assert.DoesNotContain("net session", UninstallScriptGenerator.GenerateBat(apps));
    }

    [Theory]
    [InlineData("npm:left-pad")]
    [InlineData("winget: ")]
    [InlineData("winget")]
    public void UnknownProviderOrBlankIdIsAFormatError(string argument)
    {
        Assert.Throws<FormatException>(() => UninstallTestCli.ParseAppArgument(argument));
    }

    [Theory]
    [InlineData("winget:Bad%PATH%")]
    [InlineData("winget:Bad\"Id")]
    public void IdThatCmdWouldInterpretIsRejected(string argument)
    {
        var apps = UninstallTestCli.ParseAppArguments(new[] { argument });

        Assert.Throws<ArgumentException>(() => UninstallScriptGenerator.GenerateBat(apps));
    }

    [Fact]
    public void ArgumentsWithoutTheFlagAreANormalStart()
    {
        Assert.Null(UninstallTestCli.TryParse(new[] { "app.exe", "--test-review-prompt" }));
    }
}
