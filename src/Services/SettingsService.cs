/*
 * Stores the chosen UI language code as JSON in a settings file under the user's local application
 * data folder. LoadLanguage returns null when the file is missing, unreadable or malformed, or
 * when its language is blank, so callers can treat null as a first run. SaveLanguage creates the
 * folder before writing and ignores any failure.
 */
using System.IO;
using System.Text.Json;

namespace WingetReinstallTool.Services;

public static class SettingsService
{
    private class SettingsData
    {
        public string? Language { get; set; }
    }

    /// <summary>
    /// The app's "App-Re" folder under local app data, also used by ReviewPromptStore.
    /// </summary>
    internal static string AppDataFolder =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "App-Re"
        );

    private static string SettingsPath => Path.Combine(AppDataFolder, "settings.json");

    public static string? LoadLanguage()
    {
        try
        {
            if (!File.Exists(SettingsPath))
                return null;

            var json = File.ReadAllText(SettingsPath);
            var data = JsonSerializer.Deserialize<SettingsData>(json);
            // A whitespace-only value such as " " is normalised to null, like a missing one.
            return string.IsNullOrWhiteSpace(data?.Language) ? null : data.Language;
        }
        catch
        {
            // 設定ファイルが壊れている場合は初回起動扱いにする
            return null;
        }
    }

    public static void SaveLanguage(string languageCode)
    {
        try
        {
            var dir = Path.GetDirectoryName(SettingsPath)!;
            // CreateDirectory does nothing when the folder already exists, so the first save and
            // later saves take the same path.
            Directory.CreateDirectory(dir);

            var data = new SettingsData { Language = languageCode };
            var json = JsonSerializer.Serialize(data);
            File.WriteAllText(SettingsPath, json);
        }
        catch
        {
            // 保存失敗時は設定変更内容のみ残る（アプリ起動には影響しない）
        }
    }
}
