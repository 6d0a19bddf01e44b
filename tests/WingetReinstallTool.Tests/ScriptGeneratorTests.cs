/*
 * Tests the PowerShell and .bat restore scripts built from one app per provider, including a name
 * and an id full of characters special to each shell. The language is set first because the script
 * text comes from the current language.
 */
using WingetReinstallTool.Models;
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class ScriptGeneratorTests
{
    /// <summary>
    /// The Chocolatey entry's id holds a $, and its name holds quotes, backticks, &amp; and
    /// parentheses, which PowerShell and cmd each treat specially.
    /// </summary>
    private static List<AppInfo> MixedApps() => new()
    {
        new AppInfo { Id = "Git.Git", Name = "Git", Provider = RestoreProvider.WinGet },
        new AppInfo { Id = "node$js", Name = "Say \"hi\" `now` & (go)", Provider = RestoreProvider.Chocolatey },
        new AppInfo { Id = "extras/vscode", Name = "Visual Studio Code", Provider = RestoreProvider.Scoop },
    };

    [Fact]
    public void Ps1InstallsEachAppWithItsProviderAndEscapesForPowerShell()
    {
        LocalizationService.SetLanguage("en-US");

        var ps1 = ScriptGenerator.Generate(MixedApps());

        Assert.Contains("winget install --id \"Git.Git\" --exact --silent", ps1);
        Assert.Contains("choco install \"node`$js\" -y", ps1);
        Assert.Contains("scoop install \"extras/vscode\"", ps1);
        Assert.Contains("scoop bucket add \"extras\"", ps1);
        // PowerShell escaping is expected to put a backtick before $, " and `, so `now` becomes
        // ``now``, while & and parentheses inside the quotes stay as they are.
        Assert.Contains("$failed += \"Say `\"hi`\" ``now`` & (go) (node`$js)\"", ps1);
        Assert.Contains("Start-Process -FilePath \"powershell.exe\"", ps1);
    }

    [Fact]
    public void BatEscapesForCmdAndCallsTheScoopShim()
    {
        LocalizationService.SetLanguage("en-US");

        var bat = ScriptGenerator.GenerateBat(MixedApps());

        Assert.Contains("call scoop bucket add extras", bat);
        // cmd escaping is expected to put ^ before & and parentheses but leave quotes and
        // backticks alone. The next line shows the piped choco command's 2>&1 and | escaped the
        // same way.
        Assert.Contains("set \"failedList=%failedList% Say \"hi\" `now` ^& ^(go^)\"", bat);
        Assert.Contains("choco install \"node`$js\" -y 2^>^&1 ^| ForEach-Object", bat);
        Assert.Contains("where scoop >nul 2>&1", bat);
    }

    [Fact]
    public void OnlyJapaneseAndEnglishReachTheBat()
    {
        var apps = MixedApps();
        // ja-JP text is expected in both scripts. fr-FR text reaches only the .ps1, and the .bat
        // falls back to the English header.
        LocalizationService.SetLanguage("ja-JP");
        var japanese = LocalizationService.GetStringFor("ScriptHeaderTitle", "ja-JP");
        Assert.Contains(japanese, ScriptGenerator.Generate(apps));
        Assert.Contains(japanese, ScriptGenerator.GenerateBat(apps));

        LocalizationService.SetLanguage("fr-FR");
        Assert.Contains(LocalizationService.GetStringFor("ScriptHeaderTitle", "fr-FR"), ScriptGenerator.Generate(apps));
        Assert.Contains(LocalizationService.GetStringFor("ScriptHeaderTitle", "en-US"), ScriptGenerator.GenerateBat(apps));
        LocalizationService.SetLanguage("en-US");
    }
}
