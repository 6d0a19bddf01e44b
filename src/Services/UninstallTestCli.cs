/*
 * Reads the debug command line that asks for an uninstall script. TryParse finds the flag and
 * treats each later argument as an app spec, except an --output option and its value, then returns
 * a Request. ParseAppArguments turns each "provider:id[:name]" spec into an AppInfo and stops with
 * a FormatException at the first bad one. Providers are accepted by enum name, ignoring case, or
 * by the listed aliases.
 */
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

/// <summary>
/// スクリプト生成機能のデバッグ・確認用コマンドラインの解析。
///
/// 指定されたアプリ一覧と出力先パスをコマンドライン引数から読み取る。
/// 通常起動には一切影響しないオプションで起動された場合のみ動作する。
///
/// --generate-uninstall-test winget:Git.Git chocolatey:nodejs scoop:nerdfonts
/// --generate-uninstall-test winget:Git.Git --output C:\Temp\AppRe-Uninstall.bat
/// </summary>
public static class UninstallTestCli
{
    public const string FlagName = "--generate-uninstall-test";
    private const string OutputOptionName = "--output";

    /// <summary>
    /// "provider:id" または "provider:id:name" のアプリ引数を AppInfo に変換する。
    /// 不正な文字列の場合は FormatException を投げる。
    /// </summary>
    public static AppInfo ParseAppArgument(string argument)
    {
        // At most three parts are split, so any further colons stay in the name:
        // "winget:Git.Git:Git: full" gives id "Git.Git" and name "Git: full".
        var parts = argument.Split(':', 3);
        if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[0]) || string.IsNullOrWhiteSpace(parts[1]))
        {
            throw new FormatException(
                $"Invalid uninstall test argument '{argument}'. Expected 'provider:id' or 'provider:id:name'.");
        }

        if (!TryParseProvider(parts[0], out var provider))
        {
            throw new FormatException(
                $"Unknown provider '{parts[0]}' in '{argument}'. Expected one of: winget, choco, scoop " +
                $"(or the RestoreProvider names: {string.Join(", ", Enum.GetNames<RestoreProvider>())}).");
        }

        var id = parts[1];
        // A missing or blank name falls back to the id, so "scoop:nerdfonts" is named "nerdfonts".
        var name = parts.Length >= 3 && !string.IsNullOrWhiteSpace(parts[2]) ? parts[2] : id;

        // Source becomes the enum name, for example "Chocolatey" even when the alias "choco" was
        // given.
        return new AppInfo
        {
            Id = id,
            Name = name,
            Provider = provider,
            Source = provider.ToString(),
        };
    }

    public static List<AppInfo> ParseAppArguments(IEnumerable<string> arguments) =>
        arguments.Select(ParseAppArgument).ToList();

    /// <summary>
    /// 正規名("WinGet","Chocolatey","Scoop")と、ユーザーが慣れている別名("winget","choco","scoop")の両方を受け付ける。
    /// </summary>
    private static bool TryParseProvider(string text, out RestoreProvider provider)
    {
        // The enum names already match here regardless of case, so of the aliases only "choco"
        // actually relies on the switch below.
        if (Enum.TryParse(text, ignoreCase: true, out provider))
        {
            return true;
        }

        switch (text.ToLowerInvariant())
        {
            case "winget":
                provider = RestoreProvider.WinGet;
                return true;
            case "choco":
            case "chocolatey":
                provider = RestoreProvider.Chocolatey;
                return true;
            case "scoop":
                provider = RestoreProvider.Scoop;
                return true;
            default:
                // The out parameter must be assigned. False makes ParseAppArgument throw, so this
                // value is never used.
                provider = RestoreProvider.WinGet;
                return false;
        }
    }

    /// <param name="AppArguments">アプリ指定("winget:Git.Git" 等)。</param>
    /// <param name="OutputPath">出力先パス。省略時は null。</param>
    public sealed record Request(IReadOnlyList<string> AppArguments, string? OutputPath);

    /// <summary>
    /// --generate-uninstall-test を含まない（通常起動）場合は null を返す。
    /// </summary>
    public static Request? TryParse(IReadOnlyList<string> commandLineArgs)
    {
        int flagIndex = -1;
        for (int i = 0; i < commandLineArgs.Count; i++)
        {
            // Only the first occurrence of the flag counts, and any arguments before it are
            // ignored.
            if (string.Equals(commandLineArgs[i], FlagName, StringComparison.OrdinalIgnoreCase))
            {
                flagIndex = i;
                break;
            }
        }

        if (flagIndex < 0)
        {
            return null;
        }

        string? outputPath = null;
        var appArguments = new List<string>();

        for (int i = flagIndex + 1; i < commandLineArgs.Count; i++)
        {
            // A trailing --output has no value, so it fails the i + 1 check and is added as an app
            // argument, which ParseAppArgument then rejects.
            if (string.Equals(commandLineArgs[i], OutputOptionName, StringComparison.OrdinalIgnoreCase)
                && i + 1 < commandLineArgs.Count)
            {
                // ++i consumes the path so it is not also read as an app; a repeated --output
                // keeps the last path.
                outputPath = commandLineArgs[++i];
                continue;
            }

            appArguments.Add(commandLineArgs[i]);
        }

        // When nothing follows the flag, the request carries an empty app list.
        return new Request(appArguments, outputPath);
    }
}
