/*
 * Builds a Windows batch script that uninstalls a list of apps through winget, Chocolatey or
 * Scoop. GenerateBat writes a header and counters, then an elevation block that ScriptGenerator
 * builds for the providers needing elevation. Each app then gets a block that checks the
 * provider's command exists, runs the command from BuildUninstallCommand and tallies success,
 * failure or skip, and a summary follows. BuildUninstallCommand picks each provider's syntax, and
 * QuoteId quotes the id after refusing characters cmd would still interpret. One app with such an
 * id or an unmatched provider makes the whole call throw, so no partial script is returned.
 */
using System.Text;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

public static class UninstallScriptGenerator
{
    /// <summary>
    /// A null Provider becomes the enum's zero value rather than throwing.
    /// </summary>
    private static RestoreProvider ProviderOf(AppInfo app) =>
        app.Provider.GetValueOrDefault();

    // cmd.exe が二重引用符の中でも解釈する文字（引用の終端・変数展開・改行）
    private static readonly char[] CharsInterpretedInsideQuotes = { '"', '%', '!', '\r', '\n' };

    private static string QuoteId(AppInfo app)
    {
        var id = app.Id;
        // Quoting cannot neutralise these characters: a quote would close the argument, and % or !
        // would expand variables because the script enables delayed expansion. Such ids are
        // therefore refused rather than escaped.
        if (id.IndexOfAny(CharsInterpretedInsideQuotes) >= 0)
        {
            throw new ArgumentException(
                $"App id '{id}' contains characters that cannot be used in a batch script.", nameof(app));
        }

        return $"\"{id}\"";
    }

    private static string BuildUninstallCommand(AppInfo app)
    {
        var provider = ProviderOf(app);
        // QuoteId runs inside each branch, so a bad id throws here. Any other provider value,
        // including an unnamed number cast to the enum, hits the NotSupportedException arm.
        return provider switch
        {
            RestoreProvider.WinGet =>
                $"winget uninstall --id {QuoteId(app)} --exact --silent",
            RestoreProvider.Chocolatey =>
                // --no-progress: 制御文字を含まないログにする
                $"choco uninstall {QuoteId(app)} -y --no-progress",
            RestoreProvider.Scoop =>
                // 一般ユーザーインストール専用（各ユーザーが自分スコープで実行する前提）
                $"scoop uninstall {QuoteId(app)}",
            _ => throw new NotSupportedException(
                $"Uninstall command is not defined for provider '{provider}'.")
        };
    }

    public static string GenerateBat(IEnumerable<AppInfo> apps)
    {
        var appList = apps.ToList();
        // Only Japanese is kept; every other current language falls back to English for the script
        // text.
        var language = LocalizationService.CurrentLanguage == "ja-JP" ? "ja-JP" : "en-US";
        // Each distinct provider used by the apps is kept only if ScriptGenerator reports it needs
        // elevation, and the list is passed to the elevation block below.
        var providersInScript = appList
            .Select(ProviderOf)
            .Distinct()
            .Where(ScriptGenerator.RequiresElevationFor)
            .ToList();

        var sb = new StringBuilder();

        sb.AppendLine("@echo off");
        // Delayed expansion lets !ERRORLEVEL! be read at run time inside the parenthesised blocks;
        // %ERRORLEVEL% there would be fixed when the block is parsed.
        sb.AppendLine("setlocal EnableDelayedExpansion");
        // Switches the console to the UTF-8 code page so non-ASCII names and localized messages
        // display correctly.
        sb.AppendLine("chcp 65001 > nul");
        sb.AppendLine();
        sb.AppendLine("rem ============================================");
        sb.AppendLine($"rem {ScriptGenerator.L("UninstallScriptHeaderTitle", language)}");
        sb.AppendLine($"rem {ScriptGenerator.L("ScriptGeneratedAt", language, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))}");
        sb.AppendLine($"rem {ScriptGenerator.L("ScriptTargetCount", language, appList.Count)}");
        sb.AppendLine("rem ============================================");
        sb.AppendLine();

        sb.AppendLine("set successCount=0");
        sb.AppendLine("set skippedCount=0");
        sb.AppendLine("set failedCount=0");
        sb.AppendLine("set \"failedList=\"");
        sb.AppendLine("set \"skippedList=\"");
        sb.AppendLine();

        ScriptGenerator.AppendUacSelfElevationBat(sb, language, providersInScript);

        for (int i = 0; i < appList.Count; i++)
        {
            var app = appList[i];
            var provider = ProviderOf(app);
            var commandName = ScriptGenerator.CommandNameFor(provider);
            // A batch file started without call would not return control to this script, so
            // providers flagged here get the call prefix.
            var callPrefix = ScriptGenerator.IsBatchShimFor(provider) ? "call " : "";
            // For example, the third of five apps, Git via WinGet, gives "[3/5] Git (WinGet)".
            var blockName = $"[{i + 1}/{appList.Count}] {app.Name} ({provider})";

            sb.AppendLine($"rem ===== BEGIN APP BLOCK: {blockName} =====");
            // where leaves ERRORLEVEL at 0 only when the command is found; its output and errors
            // are discarded.
            sb.AppendLine($"where {commandName} >nul 2>&1");
            sb.AppendLine("if !ERRORLEVEL!==0 (");
            sb.AppendLine($"    echo {ScriptGenerator.EscapeForBatBlock(ScriptGenerator.L("UninstallScriptUninstalling", language, i + 1, appList.Count, app.Name, provider))}");
            sb.AppendLine($"    {callPrefix}{BuildUninstallCommand(app)}");
            sb.AppendLine("    if !ERRORLEVEL!==0 (");
            sb.AppendLine($"        echo   {ScriptGenerator.L("UninstallScriptOk", language)}: {ScriptGenerator.EscapeForBatBlock(app.Name)}");
            sb.AppendLine("        set /a successCount+=1");
            sb.AppendLine("    ) else (");
            sb.AppendLine($"        echo   {ScriptGenerator.L("UninstallScriptFailedLabel", language)}: {ScriptGenerator.EscapeForBatBlock(app.Name)}");
            sb.AppendLine("        set /a failedCount+=1");
            // Each app block is a separate statement parsed after the previous one has run, so
            // %failedList% here already holds the earlier names.
            sb.AppendLine($"        set \"failedList=%failedList% {ScriptGenerator.EscapeForBatBlock(app.Name)}\"");
            sb.AppendLine("    )");
            sb.AppendLine(") else (");
            sb.AppendLine($"    echo {ScriptGenerator.EscapeForBatBlock(ScriptGenerator.L("UninstallScriptSkippedProviderMissing", language, i + 1, appList.Count, provider, app.Name))}");
            sb.AppendLine("    set /a skippedCount+=1");
            sb.AppendLine($"    set \"skippedList=%skippedList% {ScriptGenerator.EscapeForBatBlock(app.Name)}\"");
            sb.AppendLine(")");
            sb.AppendLine("echo.");
            sb.AppendLine($"rem ===== END APP BLOCK: {blockName} =====");
            sb.AppendLine();
        }

        sb.AppendLine($"echo {ScriptGenerator.L("UninstallScriptFinishedHeader", language)}");
        // The placeholder text "%successCount%" goes into the script and expands when it runs,
        // while the total is fixed now.
        sb.AppendLine($"echo {ScriptGenerator.L("UninstallScriptUninstalledCount", language, "%successCount%", appList.Count)}");
        sb.AppendLine($"echo {ScriptGenerator.L("UninstallScriptSkippedCount", language, "%skippedCount%", appList.Count)}");
        sb.AppendLine($"echo {ScriptGenerator.L("UninstallScriptFailedCount", language, "%failedCount%", appList.Count)}");
        sb.AppendLine("if %failedCount% GTR 0 (");
        sb.AppendLine($"    echo {ScriptGenerator.L("ScriptFailedApps", language)}%failedList%");
        sb.AppendLine(")");
        sb.AppendLine("if %skippedCount% GTR 0 (");
        sb.AppendLine($"    echo {ScriptGenerator.L("UninstallScriptSkippedAppsLabel", language)}%skippedList%");
        sb.AppendLine(")");
        sb.AppendLine();
        // Keeps the console window open so the summary can be read.
        sb.AppendLine("pause");

        return sb.ToString();
    }
}
