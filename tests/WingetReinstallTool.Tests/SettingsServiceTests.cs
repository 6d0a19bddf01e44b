using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class SettingsServiceTests
{
    [Fact]
    public void SavedLanguageLoadsBackAndACorruptFileLoadsAsNone()
    {
        using var appData = new TempLocalAppData();
        Assert.Null(SettingsService.LoadLanguage());

        SettingsService.SaveLanguage("zh-Hans");
        Assert.Equal("zh-Hans", SettingsService.LoadLanguage());

        File.WriteAllText(Path.Combine(appData.AppFolder, "settings.json"), "{ not json");
        Assert.Null(SettingsService.LoadLanguage());
    }
}
