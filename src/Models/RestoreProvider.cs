namespace WingetReinstallTool.Models;

/// <summary>
/// The package manager that can reinstall an app. WinGet is the zero value, so an app with no
/// provider falls back to it.
/// </summary>
public enum RestoreProvider
{
    WinGet,
    Chocolatey,
    Scoop,
}
