using System.Text;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;
public static class ScriptGenerator
{
    public static readonly Encoding BatFileEncoding = new UTF8Encoding(false);

    // Records the install CLI for one provider: the command name to availability-check, how to build the
    // command for a selected app, plus which self-bootstrap and elevation behavior comes with it.
    private sealed record ProviderCli(
        string CommandName,
        Func<AppInfo, string> BuildInstallCommand,
        ProviderBootstrap? Bootstrap = null,
        bool RequiresElevation = false,
        bool IsBatchShim = false);

    // How a package manager is self-bootstrapped when it is missing, for both the generated .ps1 and .bat.
    //   InstallRoot = where the installer puts the manager; a root that exists without its executable means a
    //   broken prior install, which is reported instead of bootstrapped again.
    private sealed record ProviderBootstrap(
        string Ps1InstallExpression,
        string DefaultBinDirPs1, string DefaultBinDirBat,
        string ExecutableFileName,
        string InstallRootPs1, string InstallRootBat);

    /// <summary>
    /// An app with no provider falls back to the enum's default value.
    /// </summary>
    private static RestoreProvider ProviderOf(AppInfo app) => app.Provider.GetValueOrDefault();

    // Package manager → install CLI. The restore script is the generated .ps1 handed to the Windows
    // PowerShell powershell.exe process, so every provider installs directly with its executable.
    private static readonly Dictionary<RestoreProvider, ProviderCli> ProviderClis = new()
    {
        [RestoreProvider.WinGet] = new ProviderCli(
            CommandName: "winget",
            BuildInstallCommand: app => $"winget install --id \"{EscapeForPs1DoubleQuoted(app.Id)}\" --exact --silent --accept-package-agreements --accept-source-agreements",
            // winget ships with Windows, so it needs no self-heal.
            Bootstrap: null,
            RequiresElevation: false),
        [RestoreProvider.Chocolatey] = new ProviderCli(
            CommandName: "choco",
            BuildInstallCommand: app => $"choco install \"{EscapeForPs1DoubleQuoted(app.Id)}\" -y",
            Bootstrap: new ProviderBootstrap(
                Ps1InstallExpression: "Set-ExecutionPolicy Bypass -Scope Process -Force; [System.Net.ServicePointManager]::SecurityProtocol = [System.Net.ServicePointManager]::SecurityProtocol -bor 3072; iex ((New-Object System.Net.WebClient).DownloadString('https://community.chocolatey.org/install.ps1'))",
                DefaultBinDirPs1: @"$env:ProgramData\chocolatey\bin",
                DefaultBinDirBat: @"%ProgramData%\chocolatey\bin",
                ExecutableFileName: "choco.exe",
                InstallRootPs1: @"$env:ProgramData\chocolatey",
                InstallRootBat: @"%ProgramData%\chocolatey"),
            RequiresElevation: true),
        [RestoreProvider.Scoop] = new ProviderCli(
            CommandName: "scoop",
            BuildInstallCommand: app => $"scoop install \"{EscapeForPs1DoubleQuoted(app.Id)}\"",
            Bootstrap: new ProviderBootstrap(
                Ps1InstallExpression: "Set-ExecutionPolicy Bypass -Scope Process -Force; $appReScoopInstallScript = Invoke-RestMethod get.scoop.sh; $appReScoopInstallPath = Join-Path $env:TEMP 'appre-scoop-install.ps1'; Set-Content -Path $appReScoopInstallPath -Value $appReScoopInstallScript -Encoding UTF8; powershell -NoProfile -ExecutionPolicy Bypass -File $appReScoopInstallPath -RunAsAdmin",
                DefaultBinDirPs1: @"$env:USERPROFILE\scoop\shims",
                DefaultBinDirBat: @"%USERPROFILE%\scoop\shims",
                ExecutableFileName: "scoop.cmd",
                InstallRootPs1: @"$env:USERPROFILE\scoop",
                InstallRootBat: @"%USERPROFILE%\scoop"),
            RequiresElevation: false,
            IsBatchShim: true),
    };

    internal static string CommandNameFor(RestoreProvider provider) => ProviderClis[provider].CommandName;

    internal static bool IsBatchShimFor(RestoreProvider provider) => ProviderClis[provider].IsBatchShim;

    internal static bool RequiresElevationFor(RestoreProvider provider) => ProviderClis[provider].RequiresElevation;

    /// <summary>
    /// A provider missing from ProviderClis throws KeyNotFoundException here and in the other
    /// ProviderClis lookups.
    /// </summary>
    private static string BuildInstallCommand(AppInfo app) => ProviderClis[ProviderOf(app)].BuildInstallCommand(app);

    // Stable provider key used to compose generated-code variable names and translation keys; invariant
    // English regardless of display names, which may be localized in the future.
    private static string ProviderKey(RestoreProvider provider) => provider.ToString();

    // Output keywords used by the generated scripts to judge an install result. "already installed"
    // is matched in each language the package manager may print in.
    private static readonly string[] AlreadyInstalledKeywords =
    [
        "already installed",                // English (winget / choco)
        "インストール済み",                   // Japanese
        "déjà installé",                     // French
        "ya instalado",                      // Spanish
        "già installato",                    // Italian
        "已安装",                             // Simplified Chinese
    ];

    // Output that marks a successful install even when the package manager returns a non-zero exit code.
    private static readonly string[] ForceSuccessKeywords =
    [
        "was installed successfully",
    ];

    // Output that marks a failed install even on exit code 0,
    // e.g. Scoop exits with 0 when it cannot find a manifest.
    private static readonly string[] ForceFailureKeywords =
    [
        "find manifest for",
    ];

    // Builds the restore .ps1 for Windows PowerShell. Its strings are translated for
    // LocalizationService.CurrentLanguage through L(), fixed at generation time.
    public static string Generate(IEnumerable<AppInfo> apps)
    {
        // The input is materialized once because it is counted, filtered and indexed many times
        // below.
        var list = apps.ToList();
        var lang = LocalizationService.CurrentLanguage;

        // Providers appearing among the selected apps, in first-seen order.
        var providers = list.Select(ProviderOf).Distinct().ToList();

        // Providers that need admin elevation; only these open the elevated-self-relaunch path.
        var elevationProviders = providers.Where(p => ProviderClis[p].RequiresElevation).ToList();

        var sb = new StringBuilder();

        // Header comment block with usage notes.
        sb.AppendLine("<#");
        sb.AppendLine($"    {L("ScriptHeaderTitle", lang)}");
        // Local time at generation, not at run time.
        sb.AppendLine($"    {L("ScriptGeneratedAt", lang, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))}");
        sb.AppendLine($"    {L("ScriptTargetCount", lang, list.Count)}");
        sb.AppendLine();
        sb.AppendLine($"    {L("ScriptUsageHeader", lang)}");
        sb.AppendLine($"        {L("ScriptUsagePs1", lang)}");
        sb.AppendLine("        powershell -ExecutionPolicy Bypass -File \"...\"");
        sb.AppendLine($"        {L("ScriptUsageCopyLine", lang)}");
        sb.AppendLine("#>");
        sb.AppendLine();

        // Keep going on errors; failures are decided per app.
        sb.AppendLine("$ErrorActionPreference = 'Continue'");
        // The total is fixed at generation time and equals the number of app blocks written below.
        sb.AppendLine($"$total = {list.Count}");
        sb.AppendLine("$success = @()");
        sb.AppendLine("$skipped = @()");
        sb.AppendLine("$failed = @()");
        sb.AppendLine();

        // Self-elevation: only for providers that need an elevated shell (e.g. Chocolatey installing
        // under ProgramData); if elevation is denied the script keeps running and reports those apps as
        // failed in the summary instead of aborting.
        sb.AppendLine("$elevationFailed = $false");
        if (elevationProviders.Count > 0)
        {
            var elevationProviderList = string.Join("/", elevationProviders);
            // This block is emitted only when some selected provider requires elevation, so a
            // winget-only or Scoop-only script never asks for administrator rights.
            sb.AppendLine("$currentPrincipal = New-Object Security.Principal.WindowsPrincipal([Security.Principal.WindowsIdentity]::GetCurrent())");
            sb.AppendLine("$isAdmin = $currentPrincipal.IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)");
            sb.AppendLine("if (-not $isAdmin) {");
            sb.AppendLine($"    Write-Host \"{L("ScriptElevationRequired", lang, elevationProviderList)}\" -ForegroundColor Yellow");
            sb.AppendLine("    try {");
            sb.AppendLine("        $scriptPath = $MyInvocation.MyCommand.Path");
            sb.AppendLine("        Start-Process -FilePath \"powershell.exe\" -ArgumentList @('-NoProfile','-ExecutionPolicy','Bypass','-File',\"`\"$scriptPath`\"\") -Verb RunAs -ErrorAction Stop");
            // The unelevated copy exits once the elevated copy is launched, so the apps are not
            // installed twice; the elevated copy reruns the whole script from the start.
            sb.AppendLine("        exit");
            sb.AppendLine("    } catch {");
            sb.AppendLine($"        Write-Host \"{L("ScriptElevationFailed", lang, elevationProviderList)}\" -ForegroundColor Red");
            sb.AppendLine("        $elevationFailed = $true");
            sb.AppendLine("    }");
            sb.AppendLine("}");
            sb.AppendLine();
        }

        // Probe every selected provider's CLI once.
        sb.AppendLine("$providerAvailable = @{}");
        foreach (var provider in providers)
        {
            var cli = ProviderClis[provider];
            // Get-Command yields $null when the command is missing, which [bool] turns into
            // $false. The key is the invariant ProviderKey, never a display name.
            sb.AppendLine($"$providerAvailable['{ProviderKey(provider)}'] = [bool](Get-Command {cli.CommandName} -ErrorAction SilentlyContinue)");
        }
        sb.AppendLine();

        // A provider not on PATH is picked up from its default bin directory; an install root without the
        // executable is a broken install, which is reported and excluded from the bootstrap below.
        sb.AppendLine("$providerBroken = @{}");
        foreach (var provider in providers)
        {
            // Only providers with a bootstrap have a default bin directory and install root to
            // probe; winget is left as probed.
            var cli = ProviderClis[provider];
            if (cli.Bootstrap is not { } brokenBootstrap)
            {
                continue;
            }
            var key = ProviderKey(provider);
            sb.AppendLine($"if (-not $providerAvailable['{key}']) {{");
            // An executable found in the default bin directory is appended to PATH for this
            // session only, and the provider counts as available without reinstalling.
            sb.AppendLine($"    if (Test-Path \"{brokenBootstrap.DefaultBinDirPs1}\\{brokenBootstrap.ExecutableFileName}\") {{");
            sb.AppendLine($"        $env:Path += \";{brokenBootstrap.DefaultBinDirPs1}\"");
            sb.AppendLine($"        $providerAvailable['{key}'] = $true");
            sb.AppendLine($"    }} elseif (Test-Path \"{brokenBootstrap.InstallRootPs1}\") {{");
            sb.AppendLine($"        Write-Host \"{L("ScriptProviderBrokenInstall", lang, provider, brokenBootstrap.InstallRootPs1)}\" -ForegroundColor Red");
            sb.AppendLine($"        $providerBroken['{key}'] = $true");
            sb.AppendLine("    }");
            sb.AppendLine("}");
        }
        sb.AppendLine();

        // Self-bootstrap providers that are still missing and not broken.
        // Providers without a bootstrap are skipped here.
        foreach (var provider in providers)
        {
            var cli = ProviderClis[provider];
            if (cli.Bootstrap is not { } bootstrap)
            {
                continue;
            }
            var key = ProviderKey(provider);
            // A key never set in $providerBroken reads as $null, so "-not" treats it as not
            // broken; only providers flagged in the previous pass are excluded.
            sb.AppendLine($"if ((-not $providerAvailable['{key}']) -and (-not $providerBroken['{key}'])) {{");
            if (cli.RequiresElevation)
            {
                // Elevation already failed and was reported up top; the install below cannot succeed.
                sb.AppendLine("    if ($elevationFailed) {");
                sb.AppendLine($"        Write-Host \"{L("ScriptElevationFailed", lang, provider)}\" -ForegroundColor Red");
                sb.AppendLine("    } else {");
                AppendBootstrapAttemptPs1(sb, lang, provider, bootstrap, "        ");
                sb.AppendLine("    }");
            }
            else
            {
                AppendBootstrapAttemptPs1(sb, lang, provider, bootstrap, "    ");
            }
            sb.AppendLine("}");
        }
        sb.AppendLine();

        // Warn when a provider is still unavailable; its apps are reported as failed below.
        foreach (var provider in providers)
        {
            // The count in the warning covers all selected apps of that provider.
            var count = list.Count(a => ProviderOf(a) == provider);
            sb.AppendLine($"if (-not $providerAvailable['{ProviderKey(provider)}']) {{");
            sb.AppendLine($"    Write-Host \"{L("ScriptProviderNotAvailableWarning", lang, provider, count)}\" -ForegroundColor Red");
            sb.AppendLine("}");
        }
        sb.AppendLine();

        // Scoop handles buckets explicitly, so add the buckets named in the app ids before installing.
        var scoopBuckets = list
            .Where(a => ProviderOf(a) == RestoreProvider.Scoop && a.Id.Contains('/'))
            .Select(a => a.Id.Split('/')[0])
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (scoopBuckets.Count > 0)
        {
            // The 'Scoop' key must equal ProviderKey(RestoreProvider.Scoop), which is the enum
            // name; renaming the enum member changes the key written elsewhere but not this
            // literal.
            sb.AppendLine($"if ($providerAvailable['Scoop']) {{");
            foreach (var bucket in scoopBuckets)
            {
                // The output is discarded so a bucket that is already added does not clutter the
                // run. Buckets are added only when Scoop is available.
                sb.AppendLine($"    scoop bucket add \"{EscapeForPs1DoubleQuoted(bucket)}\" 2>&1 | Out-Null");
            }
            sb.AppendLine("}");
            sb.AppendLine();
        }

        // Every item goes through this block; existing installs are counted as skipped to build the final summary.
        for (int i = 0; i < list.Count; i++)
        {
            var app = list[i];
            var providerKey = ProviderKey(ProviderOf(app));
            // The label appears only in the block marker comments; the user-facing text uses the
            // escaped name.
            var label = $"[{i + 1}/{list.Count}] {app.Name} ({ProviderOf(app)})";
            var name = EscapeForPs1DoubleQuoted(app.Name);
            var id = EscapeForPs1DoubleQuoted(app.Id);

            sb.AppendLine($"# ===== BEGIN APP BLOCK: {label} =====");
            sb.AppendLine($"if ($providerAvailable['{providerKey}']) {{");
            // The escaped name is used because it is embedded in a double-quoted PowerShell
            // string.
            sb.AppendLine($"    Write-Host \"`n{L("ScriptInstalling", lang, i + 1, list.Count, name)}\" -ForegroundColor Yellow");
            sb.AppendLine("    $installOutputLines = @()");
            // 2>&1 merges error output into the captured lines so keyword matching also sees
            // messages written to stderr; $LASTEXITCODE is still set by the native command for the
            // checks below.
            sb.AppendLine($"    {BuildInstallCommand(app)} 2>&1 | ForEach-Object {{ Write-Host $_; $installOutputLines += $_ }}");
            sb.AppendLine("    $output = $installOutputLines -join \"`n\"");
            // The already-installed check comes first and wins over any exit code, so an app the
            // provider reports as present is counted as skipped even if the provider exited
            // non-zero.
            sb.AppendLine($"    if ({AlreadyInstalledPs1Condition}) {{");
            sb.AppendLine($"        Write-Host \"  → {L("ScriptAlreadyInstalledInline", lang)}\" -ForegroundColor Cyan");
            sb.AppendLine($"        $skipped += \"{name} ({id})\"");
            // Some providers print success yet return a non-zero exit code, and some fail with exit
            // code 0; the output markers override the exit code in those cases.
            sb.AppendLine($"    }} elseif (($LASTEXITCODE -ne 0 -and -not ({ForceSuccessPs1Condition})) -or ($LASTEXITCODE -eq 0 -and ({ForceFailurePs1Condition}))) {{");
            sb.AppendLine($"        $failed += \"{name} ({id})\"");
            sb.AppendLine("    } else {");
            sb.AppendLine($"        $success += \"{name} ({id})\"");
            sb.AppendLine("    }");
            sb.AppendLine("} else {");
            sb.AppendLine($"    Write-Host \"  {L("ScriptProviderNotAvailableInline", lang, ProviderOf(app))}: {name}\" -ForegroundColor Red");
            sb.AppendLine($"    $failed += \"{name} ({id}) - {L("ScriptProviderNotAvailableInline", lang, ProviderOf(app))}\"");
            sb.AppendLine("}");
            sb.AppendLine($"# ===== END APP BLOCK: {label} =====");
            sb.AppendLine();
        }

        sb.AppendLine($"Write-Host \"`n{L("ScriptCompleted", lang)}\" -ForegroundColor Green");
        // The arguments are passed as literal PowerShell subexpressions, so the counts are
        // evaluated when the script runs, not at generation time.
        sb.AppendLine($"Write-Host \"{L("ScriptNewInstallSuccess", lang, "$($success.Count)", "$total")}\"");
        sb.AppendLine($"Write-Host \"{L("ScriptAlreadyInstalledCount", lang, "$($skipped.Count)", "$total")}\" -ForegroundColor Cyan");
        sb.AppendLine($"Write-Host \"{L("ScriptFailedCount", lang, "$($failed.Count)", "$total")}\"");
        sb.AppendLine("if ($failed.Count -gt 0) {");
        sb.AppendLine($"    Write-Host \"{L("ScriptFailedApps", lang)}\" -ForegroundColor Red");
        sb.AppendLine("    $failed | ForEach-Object { Write-Host \"  - $_\" -ForegroundColor Red }");
        sb.AppendLine("}");
        sb.AppendLine("if ($skipped.Count -gt 0) {");
        sb.AppendLine($"    Write-Host \"{L("ScriptAlreadyInstalledApps", lang)}\" -ForegroundColor Cyan");
        sb.AppendLine("    $skipped | ForEach-Object { Write-Host \"  - $_\" -ForegroundColor Cyan }");
        sb.AppendLine("}");
        sb.AppendLine();
        sb.AppendLine($"Write-Host \"`n{L("ScriptPressEnterToExit", lang)}\"");
        // Read-Host throws in hosts without console input; the error is swallowed so the script
        // ends quietly.
        sb.AppendLine("try { [void](Read-Host) } catch { }");

        return sb.ToString();
    }

    // Generated-.ps1 fragment that attempts a provider's self-install and reports success/failure; written inside
    // the "if (-not $providerAvailable[...])" gate with the surrounding indentation supplied by the caller.
    private static void AppendBootstrapAttemptPs1(StringBuilder sb, string lang, RestoreProvider provider, ProviderBootstrap bootstrap, string indent)
    {
        var key = ProviderKey(provider);
        // The caller supplies the indent so the fragment nests inside either one or two levels of
        // if-block.
        sb.AppendLine($"{indent}Write-Host \"{L("ScriptProviderBootstrapping", lang, provider)}\" -ForegroundColor Yellow");
        sb.AppendLine($"{indent}try {{");
        sb.AppendLine($"{indent}    {bootstrap.Ps1InstallExpression}");
        sb.AppendLine($"{indent}}} catch {{");
        sb.AppendLine($"{indent}    Write-Host \"{L("ScriptProviderBootstrapFailed", lang, provider)}: $($_.Exception.Message)\" -ForegroundColor Red");
        sb.AppendLine($"{indent}}}");
        // Success is judged by the executable appearing in the default bin directory, not by the
        // install expression's outcome, because a catch only sees terminating errors.
        sb.AppendLine($"{indent}if (Test-Path \"{bootstrap.DefaultBinDirPs1}\\{bootstrap.ExecutableFileName}\") {{");
        sb.AppendLine($"{indent}    $env:Path += \";{bootstrap.DefaultBinDirPs1}\"");
        sb.AppendLine($"{indent}    $providerAvailable['{key}'] = $true");
        sb.AppendLine($"{indent}}} else {{");
        sb.AppendLine($"{indent}    Write-Host \"{L("ScriptProviderBootstrapFailed", lang, provider)}\" -ForegroundColor Red");
        sb.AppendLine($"{indent}}}");
    }

    public static string GenerateBat(IEnumerable<AppInfo> apps)
    {
        var list = apps.ToList();
        // The .bat supports only ja-JP or en-US, decided at generation time.
        var lang = LocalizationService.CurrentLanguage == "ja-JP" ? "ja-JP" : "en-US";

        var providers = list.Select(ProviderOf).Distinct().ToList();
        var elevationProviders = providers.Where(p => ProviderClis[p].RequiresElevation).ToList();

        var sb = new StringBuilder();

        // The .bat is written as UTF-8 without BOM, so the console is switched to the UTF-8 code page.
        sb.AppendLine("@echo off");
        sb.AppendLine("setlocal EnableDelayedExpansion");
        // Code page 65001 is UTF-8, matching BatFileEncoding, so non-ASCII translated text prints
        // correctly.
        sb.AppendLine("chcp 65001 > nul");
        sb.AppendLine();
        sb.AppendLine("rem ============================================");
        sb.AppendLine($"rem {L("ScriptHeaderTitle", lang)} ({L("ScriptStandaloneNote", lang)})");
        sb.AppendLine($"rem {L("ScriptGeneratedAt", lang, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))}");
        sb.AppendLine($"rem {L("ScriptTargetCount", lang, list.Count)}");
        sb.AppendLine($"rem {L("ScriptUsageCopyLine", lang)}");
        sb.AppendLine("rem ============================================");
        sb.AppendLine();

        sb.AppendLine("set successCount=0");
        sb.AppendLine("set skippedCount=0");
        sb.AppendLine("set failedCount=0");
        sb.AppendLine("set \"failedList=\"");
        sb.AppendLine("set \"skippedList=\"");
        // Each install step writes its output to this log, which findstr then checks.
        sb.AppendLine("set \"wgtLog=%TEMP%\\wgt_result.log\"");
        sb.AppendLine("set \"ElevationFailed=0\"");
        sb.AppendLine();

        AppendUacSelfElevationBat(sb, lang, elevationProviders);

        // Look each CLI up once and record the result in its availability variable.
        foreach (var provider in providers)
        {
            var cli = ProviderClis[provider];
            var availabilityVar = BatAvailabilityVar(provider);
            // where sets ERRORLEVEL 0 only when the command is found on PATH.
            sb.AppendLine($"where {cli.CommandName} >nul 2>&1");
            sb.AppendLine($"if %ERRORLEVEL%==0 (set {availabilityVar}=1) else (set {availabilityVar}=0)");
        }
        sb.AppendLine();

        // Pick up providers from their default bin directory, report broken installs and
        // self-bootstrap providers that are still missing. Providers without a bootstrap are skipped here.
        foreach (var provider in providers)
        {
            var cli = ProviderClis[provider];
            if (cli.Bootstrap is not { } bootstrap)
            {
                continue;
            }
            var availabilityVar = BatAvailabilityVar(provider);
            // Labels carry the provider key so each provider's goto targets are unique within the
            // .bat.
            var label = "AppReBootstrap" + ProviderKey(provider);
            var exeProbe = bootstrap.DefaultBinDirBat + "\\" + bootstrap.ExecutableFileName;

            // The bootstrap section is written at top level with goto rather than inside
            // parentheses, so each %...% is expanded when its own line runs.
            sb.AppendLine($"if \"%{availabilityVar}%\"==\"1\" goto :{label}Done");
            sb.AppendLine($"if not exist \"{exeProbe}\" goto :{label}CheckBroken");
            sb.AppendLine($"set \"PATH=%PATH%;{bootstrap.DefaultBinDirBat}\"");
            sb.AppendLine($"set {availabilityVar}=1");
            sb.AppendLine($"goto :{label}Done");
            sb.AppendLine();
            sb.AppendLine($":{label}CheckBroken");
            sb.AppendLine($"if not exist \"{bootstrap.InstallRootBat}\" goto :{label}Needed");
            sb.AppendLine($"echo {EscapeForBatBlock(L("ScriptProviderBrokenInstall", lang, provider, bootstrap.InstallRootBat))}");
            sb.AppendLine($"goto :{label}Done");
            sb.AppendLine();
            sb.AppendLine($":{label}Needed");
            if (cli.RequiresElevation)
            {
                sb.AppendLine($"if \"%ElevationFailed%\"==\"1\" goto :{label}ElevationSkip");
            }
            sb.AppendLine($"echo {L("ScriptProviderBootstrapping", lang, provider)}");
            // Put the Windows PowerShell module directories first in PSModulePath, then save the
            // install expression as a .ps1 and run it by path.
            sb.AppendLine("set \"PSModulePath=%SystemRoot%\\system32\\WindowsPowerShell\\v1.0\\Modules;%ProgramFiles%\\WindowsPowerShell\\Modules;%PSModulePath%\"");
            // The install expression is saved as a .ps1 and run with -File instead of being passed
            // inline on the powershell command line.
            var scriptPath = $"%TEMP%\\{label}.ps1";
            sb.AppendLine($"echo {bootstrap.Ps1InstallExpression}> \"{scriptPath}\"");
            // For Scoop, log the bootstrap output and keep its exit code so both can be shown if the install fails.
            var isScoop = provider == RestoreProvider.Scoop;
            var bootLog = "%TEMP%\\" + label + "_log.txt";
            var exitVar = label + "ExitCode";
            if (isScoop)
            {
                sb.AppendLine($"powershell -NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\" > \"{bootLog}\" 2>&1");
                // ERRORLEVEL is saved right away, because the next command would overwrite it.
                sb.AppendLine($"set \"{exitVar}=%ERRORLEVEL%\"");
            }
            else
            {
                sb.AppendLine($"powershell -NoProfile -ExecutionPolicy Bypass -File \"{scriptPath}\"");
            }
            // As in the .ps1, success means the executable exists in the default bin directory;
            // the PowerShell exit code alone decides nothing.
            sb.AppendLine($"if not exist \"{bootstrap.DefaultBinDirBat}\\{bootstrap.ExecutableFileName}\" goto :{label}BootstrapFailed");
            sb.AppendLine($"set \"PATH=%PATH%;{bootstrap.DefaultBinDirBat}\"");
            sb.AppendLine($"set {availabilityVar}=1");
            sb.AppendLine($"goto :{label}Done");
            sb.AppendLine();
            sb.AppendLine($":{label}BootstrapFailed");
            sb.AppendLine($"echo {EscapeForBatBlock(L("ScriptProviderBootstrapFailed", lang, provider))}");
            if (isScoop)
            {
                sb.AppendLine($"echo Exit code: %{exitVar}%");
                sb.AppendLine("echo ---- PowerShell output ----");
                sb.AppendLine($"type \"{bootLog}\" 2>nul");
                sb.AppendLine("echo ----------------------------");
            }
            if (cli.RequiresElevation)
            {
                // Elevation was refused: skip the bootstrap, which could not succeed, and say so.
                sb.AppendLine($"goto :{label}Done");
                sb.AppendLine();
                sb.AppendLine($":{label}ElevationSkip");
                sb.AppendLine($"echo {EscapeForBatBlock(L("ScriptElevationFailed", "en-US", provider))}");
            }
            sb.AppendLine($":{label}Done");
            sb.AppendLine();
        }

        sb.AppendLine();

        // Warn when a provider is still unavailable; its apps are reported as failed below.
        foreach (var provider in providers)
        {
            var count = list.Count(a => ProviderOf(a) == provider);
            sb.AppendLine($"if \"%{BatAvailabilityVar(provider)}%\"==\"0\" (");
            sb.AppendLine($"    echo {EscapeForBatBlock(L("ScriptProviderNotAvailableWarning", lang, provider, count))}");
            sb.AppendLine(")");
        }
        sb.AppendLine();

        // Scoop handles buckets explicitly, so add the buckets named in the app ids before installing.
        var scoopBuckets = list
            .Where(a => ProviderOf(a) == RestoreProvider.Scoop && a.Id.Contains('/'))
            .Select(a => a.Id.Split('/')[0])
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (scoopBuckets.Count > 0)
        {
            // scoop.cmd is a batch file, so it must be invoked with "call" to return to this batch afterwards.
            var scoopAvailabilityVar = BatAvailabilityVar(RestoreProvider.Scoop);
            // Without "call", control would pass to scoop.cmd and never return to this batch.
            var scoopCallPrefix = ProviderClis[RestoreProvider.Scoop].IsBatchShim ? "call " : "";

            sb.AppendLine($"if \"%{scoopAvailabilityVar}%\"==\"1\" (");
            foreach (var bucket in scoopBuckets)
            {
                // The bucket name is escaped for cmd but not quoted.
                sb.AppendLine($"    {scoopCallPrefix}scoop bucket add {EscapeForBatBlock(bucket)} >nul 2>&1");
            }
            sb.AppendLine(")");
            sb.AppendLine();
        }

        // Each item: apps whose provider is unavailable are reported as failed without an install attempt.
        for (int i = 0; i < list.Count; i++)
        {
            var app = list[i];
            var availabilityVar = BatAvailabilityVar(ProviderOf(app));
            var label = $"[{i + 1}/{list.Count}] {app.Name} ({ProviderOf(app)})";

            sb.AppendLine($"rem ===== BEGIN APP BLOCK: {label} =====");
            sb.AppendLine($"if \"%{availabilityVar}%\"==\"1\" (");
            sb.AppendLine($"    echo {EscapeForBatBlock(L("ScriptInstalling", lang, i + 1, list.Count, app.Name))}");
            // The install command is written to a one-off .ps1 that shows and logs its output and
            // exits with the installer's exit code.
            var installArgs = "$appReOut = @(); " + BuildInstallCommand(app) + " 2>&1 | ForEach-Object { Write-Host $_; $appReOut += $_ }; Set-Content -Path (Join-Path $env:TEMP 'wgt_result.log') -Value $appReOut -Encoding UTF8; exit $LASTEXITCODE";
            // Every item overwrites the same step file and the same log, so items must run one
            // after another; the files are deleted only once after the loop.
            sb.AppendLine($"    echo {EscapeForBatEcho(installArgs)}> \"%TEMP%\\AppReInstallStep.ps1\"");
            // The exit code is kept before findstr overwrites ERRORLEVEL; findstr returns 0 on a match.
            sb.AppendLine("    powershell -NoProfile -ExecutionPolicy Bypass -File \"%TEMP%\\AppReInstallStep.ps1\"");
            // !ERRORLEVEL! rather than %ERRORLEVEL% because this line sits inside a parenthesized
            // block, where %...% is expanded once when the block is parsed, before powershell has
            // run.
            sb.AppendLine("    set \"wgtExit=!ERRORLEVEL!\"");
            sb.AppendLine($"    findstr /I {AlreadyInstalledFindstrPatterns} \"%wgtLog%\" >nul");
            // Delayed expansion again: each findstr result must be read after findstr runs, not at
            // block parse time.
            sb.AppendLine("    if !ERRORLEVEL!==0 (");
            sb.AppendLine($"        echo   → {EscapeForBatBlock(L("ScriptAlreadyInstalledInline", lang))}");
            sb.AppendLine("        set /a skippedCount+=1");
            // Each app block is a separate top-level statement, so %skippedList% here already
            // includes the names added by earlier blocks. The list is space-separated.
            sb.AppendLine($"        set \"skippedList=%skippedList% {EscapeForBatBlock(app.Name)}\"");
            // Non-zero exit code: a failure unless the output shows a successful install.
            sb.AppendLine("    ) else if not \"!wgtExit!\"==\"0\" (");
            sb.AppendLine($"        findstr /I {ForceSuccessFindstrPatterns} \"%wgtLog%\" >nul");
            sb.AppendLine("        if !ERRORLEVEL!==0 (");
            sb.AppendLine("            set /a successCount+=1");
            sb.AppendLine("        ) else (");
            sb.AppendLine($"            echo   {EscapeForBatBlock(L("ScriptFailedInline", lang))}: {EscapeForBatBlock(app.Name)}");
            sb.AppendLine("            set /a failedCount+=1");
            sb.AppendLine($"            set \"failedList=%failedList% {EscapeForBatBlock(app.Name)}\"");
            sb.AppendLine("        )");
            // Exit code zero: a success unless the output shows a failure, e.g. Scoop missing a manifest.
            sb.AppendLine("    ) else (");
            sb.AppendLine($"        findstr /I {ForceFailureFindstrPatterns} \"%wgtLog%\" >nul");
            sb.AppendLine("        if !ERRORLEVEL!==0 (");
            sb.AppendLine($"            echo   {EscapeForBatBlock(L("ScriptFailedInline", lang))}: {EscapeForBatBlock(app.Name)}");
            sb.AppendLine("            set /a failedCount+=1");
            sb.AppendLine($"            set \"failedList=%failedList% {EscapeForBatBlock(app.Name)}\"");
            sb.AppendLine("        ) else (");
            sb.AppendLine("            set /a successCount+=1");
            sb.AppendLine("        )");
            sb.AppendLine("    )");
            sb.AppendLine(") else (");
            sb.AppendLine($"    echo   {EscapeForBatBlock(L("ScriptProviderNotAvailableInline", lang, ProviderOf(app)))}: {EscapeForBatBlock(app.Name)}");
            sb.AppendLine("    set /a failedCount+=1");
            sb.AppendLine($"    set \"failedList=%failedList% {EscapeForBatBlock(app.Name)}\"");
            sb.AppendLine(")");
            sb.AppendLine($"rem ===== END APP BLOCK: {label} =====");
            sb.AppendLine("echo.");
            sb.AppendLine();
        }

        // The shared log and step file are removed once, after all items have used them.
        sb.AppendLine("del \"%wgtLog%\" 2>nul");
        sb.AppendLine("del \"%TEMP%\\AppReInstallStep.ps1\" 2>nul");

        sb.AppendLine($"set total={list.Count}");
        sb.AppendLine($"echo {L("ScriptCompleted", lang)}");
        // %successCount% and %total% are inserted as text and expanded by cmd at run time; this
        // line is at top level, so plain %...% expansion sees the final values.
        sb.AppendLine($"echo {L("ScriptNewInstallSuccess", lang, "%successCount%", "%total%")}");
        sb.AppendLine($"echo {L("ScriptAlreadyInstalledCount", lang, "%skippedCount%", "%total%")}");
        sb.AppendLine($"echo {L("ScriptFailedCount", lang, "%failedCount%", "%total%")}");
        sb.AppendLine("if %failedCount% GTR 0 (");
        sb.AppendLine($"    echo {L("ScriptFailedApps", lang)}%failedList%");
        sb.AppendLine(")");
        sb.AppendLine("if %skippedCount% GTR 0 (");
        sb.AppendLine($"    echo {L("ScriptAlreadyInstalledApps", lang)}%skippedList%");
        sb.AppendLine(")");
        sb.AppendLine();
        sb.AppendLine("pause");

        return sb.ToString();
    }

    // Variable recording whether the provider's CLI is available in this run (1 available, 0 not), used by every item block.
    internal static string BatAvailabilityVar(RestoreProvider provider) => $"{provider}Available";

    // Checks for administrator rights with "net session" and, if missing, relaunches this .bat elevated
    // and exits. If the relaunch fails, ElevationFailed is set and the script continues, so providers that
    // need elevation are reported as failed. Only emitted when a selected provider requires elevation.
    internal static void AppendUacSelfElevationBat(StringBuilder sb, string lang, IReadOnlyCollection<RestoreProvider> elevationProviders)
    {
        if (elevationProviders.Count == 0)
        {
            return;
        }
        var elevationProviderList = string.Join("/", elevationProviders);

        // net session succeeds only in an elevated shell, so its ERRORLEVEL is used as the admin
        // test.
        sb.AppendLine("net session >nul 2>&1");
        sb.AppendLine("if %ERRORLEVEL%==0 (set IsAdmin=1) else (set IsAdmin=0)");
        sb.AppendLine();
        sb.AppendLine("if \"%IsAdmin%\"==\"1\" goto :AppReElevationDone");
        sb.AppendLine();
        sb.AppendLine($"echo {L("ScriptElevationRequired", lang, elevationProviderList)}");
        // %~f0 is the full path of this .bat. If the UAC prompt is declined, Start-Process throws,
        // and powershell exits non-zero.
        sb.AppendLine("powershell -NoProfile -Command \"Start-Process -FilePath '%~f0' -Verb RunAs\"");
        sb.AppendLine("if %ERRORLEVEL%==0 goto :AppReElevationLaunched");
        sb.AppendLine();
        sb.AppendLine($"echo {EscapeForBatBlock(L("ScriptElevationFailed", "en-US", elevationProviderList))}");
        sb.AppendLine("set \"ElevationFailed=1\"");
        sb.AppendLine("goto :AppReElevationDone");
        sb.AppendLine();
        sb.AppendLine(":AppReElevationLaunched");
        // The unelevated instance stops here; the elevated copy does all the work.
        sb.AppendLine("exit /b 0");
        sb.AppendLine();
        sb.AppendLine(":AppReElevationDone");
        sb.AppendLine();
    }

    // .bat only: text echoed or stored inside parenthesized blocks must have cmd's special characters escaped with ^.
    internal static string EscapeForBatBlock(string text)
    {
        // The caret is doubled first so the carets added by the later replacements are not escaped
        // again. For example, "a&b" becomes "a^&b", not "a^^&b".
        return text
            .Replace("^", "^^")
            .Replace("&", "^&")
            .Replace("|", "^|")
            .Replace("<", "^<")
            .Replace(">", "^>")
            .Replace("(", "^(")
            .Replace(")", "^)");
    }

    // Escapes cmd's special characters (^ & | < > ( ) and ! under delayed expansion) so a PowerShell
    // command line survives being echoed into a .ps1 file.
    private static string EscapeForBatEcho(string text)
    {
        // Same order rule as EscapeForBatBlock. The extra "!" escape is needed because the .bat
        // runs with EnableDelayedExpansion, where an unescaped "!" would start a variable
        // reference and be dropped from the echoed .ps1 text.
        return text
            .Replace("^", "^^")
            .Replace("&", "^&")
            .Replace("|", "^|")
            .Replace("<", "^<")
            .Replace(">", "^>")
            .Replace("(", "^(")
            .Replace(")", "^)")
            .Replace("!", "^!");
    }

    // Escapes text placed inside a double-quoted PowerShell string.
    private static string EscapeForPs1DoubleQuoted(string text)
    {
        // The backtick is escaped first so the backticks added for quotes and dollars are not
        // doubled. A null input yields an empty string. For example, a"$b becomes a`"`$b.
        return (text ?? string.Empty)
            .Replace("`", "``")
            .Replace("\"", "`\"")
            .Replace("$", "`$");
    }

    /// <summary>
    /// With no arguments the string is fetched as is; otherwise it is formatted with the arguments.
    /// </summary>
    internal static string L(string key, string language, params object[] args)
        => args.Length == 0
            ? LocalizationService.GetStringFor(key, language)
            : LocalizationService.FormatFor(key, language, args);

    // Keyword lists as a PowerShell condition ("$output -match 'a' -or $output -match 'b'")
    // and as findstr /C: patterns.
    private static string AlreadyInstalledPs1Condition =>
        string.Join(" -or ", AlreadyInstalledKeywords.Select(k => $"$output -match '{k}'"));

    /// <summary>
    /// findstr /C: takes each keyword as a literal string, including spaces, and /I in the callers
    /// makes the match case-insensitive. Several /C: patterns match if any one does.
    /// </summary>
    private static string AlreadyInstalledFindstrPatterns =>
        string.Join(" ", AlreadyInstalledKeywords.Select(k => $"/C:\"{k}\""));

    private static string ForceSuccessPs1Condition =>
        string.Join(" -or ", ForceSuccessKeywords.Select(k => $"$output -match '{k}'"));

    private static string ForceSuccessFindstrPatterns =>
        string.Join(" ", ForceSuccessKeywords.Select(k => $"/C:\"{k}\""));

    private static string ForceFailurePs1Condition =>
        string.Join(" -or ", ForceFailureKeywords.Select(k => $"$output -match '{k}'"));

    private static string ForceFailureFindstrPatterns =>
        string.Join(" ", ForceFailureKeywords.Select(k => $"/C:\"{k}\""));
}
