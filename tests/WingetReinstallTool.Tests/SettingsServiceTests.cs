/*
 * Tests that SettingsService saves and loads the language under a redirected local app data
 * folder. A missing file and a file with invalid JSON both give null.
 */
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class SettingsServiceTests
{
    [Fact]
    public void SavedLanguageLoadsBackAndACorruptFileLoadsAsNone()
    {
        using var env = new TestEnvironment();
        var appFolder = env.UseLocalAppData();
        Assert.Null(SettingsService.LoadLanguage());

        SettingsService.SaveLanguage("zh-Hans");
        Assert.Equal("zh-Hans", SettingsService.LoadLanguage());

        File.WriteAllText(Path.Combine(appFolder, "settings.json"), "{ not json");
        Assert.Null(SettingsService.LoadLanguage());
    }
}
