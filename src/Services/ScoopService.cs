using System.Text.Json;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

/// <summary>
/// Lists the apps Scoop installed for this user, from its apps folder.
/// </summary>
public class ScoopService : IPackageProviderService
{
    private static string Root =>
        Environment.GetEnvironmentVariable("SCOOP") is { Length: > 0 } root
            ? root
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "scoop");

    public Task<List<AppInfo>> GetInstalledPackagesAsync() => Task.Run(() =>
    {
        var apps = new List<AppInfo>();
        var appsDir = Path.Combine(Root, "apps");
        if (!Directory.Exists(appsDir))
        {
            return apps;
        }

        foreach (var dir in Directory.GetDirectories(appsDir))
        {
            var name = Path.GetFileName(dir);
            // Scoop keeps itself under apps too; it is not an app to restore.
            if (string.Equals(name, "scoop", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // ScriptGenerator adds the bucket that an id names, so an app outside "main" carries
            // its bucket in the id.
            var bucket = ReadBucket(Path.Combine(dir, "current", "install.json"));
            apps.Add(new AppInfo
            {
                Id = bucket is { Length: > 0 } && !string.Equals(bucket, "main", StringComparison.OrdinalIgnoreCase)
                    ? $"{bucket}/{name}"
                    : name,
                Name = name,
                Provider = RestoreProvider.Scoop,
                Source = RestoreProvider.Scoop.ToString(),
            });
        }

        return apps;
    });

    private static string? ReadBucket(string installJson)
    {
        if (!File.Exists(installJson))
        {
            return null;
        }

        using var doc = JsonDocument.Parse(File.ReadAllText(installJson));
        return doc.RootElement.TryGetProperty("bucket", out var bucket) ? bucket.GetString() : null;
    }
}
