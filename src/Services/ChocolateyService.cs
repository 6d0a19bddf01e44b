using System.Xml.Linq;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

/// <summary>
/// Lists the packages Chocolatey installed, from the .nuspec files in its lib folder.
/// </summary>
public class ChocolateyService : IPackageProviderService
{
    /// <summary>
    /// ChocolateyInstall is set by Chocolatey's installer; the fallback is the root the generated
    /// scripts install to.
    /// </summary>
    private static string Root =>
        Environment.GetEnvironmentVariable("ChocolateyInstall") is { Length: > 0 } root
            ? root
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "chocolatey");

    public Task<List<AppInfo>> GetInstalledPackagesAsync() => Task.Run(() =>
    {
        var apps = new List<AppInfo>();
        var lib = Path.Combine(Root, "lib");
        if (!Directory.Exists(lib))
        {
            return apps;
        }

        foreach (var dir in Directory.GetDirectories(lib))
        {
            // A folder without its nuspec is not an installed package.
            var nuspec = Path.Combine(dir, Path.GetFileName(dir) + ".nuspec");
            if (!File.Exists(nuspec))
            {
                continue;
            }

            // The nuspec namespace differs between versions, so elements are matched by local name.
            var metadata = XDocument.Load(nuspec).Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "metadata");
            string? Value(string name) => metadata?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
            var id = Value("id") is { Length: > 0 } metadataId ? metadataId : Path.GetFileName(dir);
            apps.Add(new AppInfo
            {
                Id = id,
                Name = Value("title") is { Length: > 0 } title ? title : id,
                Provider = RestoreProvider.Chocolatey,
                Source = RestoreProvider.Chocolatey.ToString(),
            });
        }

        return apps;
    });
}
