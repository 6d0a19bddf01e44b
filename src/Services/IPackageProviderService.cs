using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

/// <summary>
/// A package manager besides winget whose installed packages can be restored by a script.
/// </summary>
public interface IPackageProviderService
{
    Task<List<AppInfo>> GetInstalledPackagesAsync();
}
