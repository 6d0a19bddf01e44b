using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

/// <summary>
/// Reads the installed apps from "winget list" and sorts them into those winget can reinstall and
/// those it can't.
/// </summary>
public class WingetService
{
    public async Task<ScanResult> GetWingetCompatibleAppsAsync(bool includeMsStore)
    {
        var startInfo = new ProcessStartInfo("winget", "list --accept-source-agreements --disable-interactivity")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            UseShellExecute = false,
            CreateNoWindow = true,
        };

        Process process;
        try
        {
            process = Process.Start(startInfo)!;
        }
        catch (Win32Exception)
        {
            // Not installed or not on PATH.
            throw new WingetNotFoundException();
        }

        using (process)
        {
            // Both streams are read at once, so a full stderr pipe can't stall winget.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            var result = ParseList(await output, includeMsStore);
            if (result is null && process.ExitCode != 0)
            {
                // winget prints most of its errors on standard output.
                var message = (await error).Trim() is { Length: > 0 } stderr
                    ? stderr
                    : string.Join(Environment.NewLine, VisibleLines(await output)).Trim();
                throw new InvalidOperationException(message);
            }

            return result ?? new ScanResult(new List<AppInfo>(), new List<AppInfo>());
        }
    }

    /// <summary>
    /// Returns null when the output holds no table. Columns are found by where the header's titles
    /// start, counted in display cells, since the titles are localized and winget pads by width.
    /// </summary>
    private static ScanResult? ParseList(string output, bool includeMsStore)
    {
        var lines = VisibleLines(output);
        var dashes = lines.FindIndex(line => line.Trim() is { Length: > 0 } text && text.All(c => c == '-'));
        if (dashes < 1)
        {
            return null;
        }

        var header = lines[dashes - 1];
        var starts = new List<int>();
        var cell = 0;
        var inTitle = false;
        foreach (var rune in header.EnumerateRunes())
        {
            if (!inTitle && rune.Value != ' ')
            {
                starts.Add(cell);
            }

            inTitle = rune.Value != ' ';
            cell += Cells(rune);
        }

        var compatible = new List<AppInfo>();
        var unsupported = new List<AppInfo>();
        foreach (var row in lines.Skip(dashes + 1).TakeWhile(line => line.Trim().Length > 0))
        {
            var app = new AppInfo
            {
                Name = Cut(row, starts[0], starts[1]),
                Id = Cut(row, starts[1], starts.Count > 2 ? starts[2] : int.MaxValue),
                Source = starts.Count > 2 ? Cut(row, starts[^1], int.MaxValue) : string.Empty,
            };
            // An id that winget cut short with an ellipsis can't be installed by any script.
            var restorable = !app.Id.EndsWith('…') &&
                             (app.Source == "winget" || (includeMsStore && app.Source == "msstore"));
            if (restorable)
            {
                app.Provider = RestoreProvider.WinGet;
                compatible.Add(app);
            }
            else
            {
                unsupported.Add(app);
            }
        }

        return new ScanResult(compatible, unsupported);
    }

    /// <summary>
    /// The text of a row between two cell positions, trimmed.
    /// </summary>
    private static string Cut(string row, int from, int to)
    {
        var sb = new StringBuilder();
        var cell = 0;
        foreach (var rune in row.EnumerateRunes())
        {
            if (cell >= from && cell < to)
            {
                sb.Append(rune.ToString());
            }

            cell += Cells(rune);
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// East Asian wide and full-width characters take two cells in the console, all others one.
    /// </summary>
    private static int Cells(Rune rune) => rune.Value switch
    {
        >= 0x1100 and <= 0x115F or >= 0x2E80 and <= 0x303E or >= 0x3041 and <= 0x33FF or
            >= 0x3400 and <= 0x4DBF or >= 0x4E00 and <= 0x9FFF or >= 0xA000 and <= 0xA4CF or
            >= 0xAC00 and <= 0xD7A3 or >= 0xF900 and <= 0xFAFF or >= 0xFE30 and <= 0xFE4F or
            >= 0xFF00 and <= 0xFF60 or >= 0xFFE0 and <= 0xFFE6 or >= 0x20000 and <= 0x3FFFD => 2,
        _ => 1,
    };

    /// <summary>
    /// Progress output is redrawn with carriage returns, so only what follows a line's last one
    /// shows on screen.
    /// </summary>
    private static List<string> VisibleLines(string output) => output.Split('\n')
        .Select(line => line.TrimEnd('\r'))
        .Select(line => line[(line.LastIndexOf('\r') + 1)..])
        .ToList();
}
