namespace WingetReinstallTool.Models;

/// <summary>
/// Where the review prompt sends the user, chosen by how the app was installed.
/// </summary>
public enum ReviewDestination
{
    MicrosoftStore,
    Vector,
}
