namespace WingetReinstallTool.Tests;

/// <summary>
/// Points local app data at a new temp folder for one test (on Linux it follows XDG_DATA_HOME),
/// and puts the old value back afterwards.
/// </summary>
public sealed class TempLocalAppData : IDisposable
{
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public TempLocalAppData()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    public string Root { get; } = Directory.CreateTempSubdirectory("appre-test-").FullName;

    /// <summary>
    /// The "App-Re" folder that the app's settings live in.
    /// </summary>
    public string AppFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "App-Re");

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
        Directory.Delete(Root, true);
    }
}
