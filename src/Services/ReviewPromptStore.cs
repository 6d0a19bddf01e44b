using System.Text.Json;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

/// <summary>
/// Keeps the review prompt's state as JSON beside the settings, in the "App-Re" folder under local
/// app data. Like SettingsService it swallows failures, so a read-only folder never breaks the
/// window.
/// </summary>
public class ReviewPromptStore
{
    private static string StatePath => Path.Combine(SettingsService.AppDataFolder, "review-prompt.json");

    /// <summary>
    /// A missing or unreadable file gives a new state, as on a first run.
    /// </summary>
    public ReviewPromptState Load()
    {
        try
        {
            return File.Exists(StatePath)
                ? JsonSerializer.Deserialize<ReviewPromptState>(File.ReadAllText(StatePath)) ?? new ReviewPromptState()
                : new ReviewPromptState();
        }
        catch
        {
            return new ReviewPromptState();
        }
    }

    public async Task SaveAsync(ReviewPromptState state)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath)!);
            await File.WriteAllTextAsync(StatePath, JsonSerializer.Serialize(state));
        }
        catch
        {
            // Not saving only means the prompt may show again on the next run.
        }
    }
}
