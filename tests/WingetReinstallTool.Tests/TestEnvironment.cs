namespace WingetReinstallTool.Tests;

/// <summary>
/// A temp folder and environment variables for one test, all put back afterwards.
/// </summary>
public sealed class TestEnvironment : IDisposable
{
    private readonly Dictionary<string, string?> _previous = new();

    public string Root { get; } = Directory.CreateTempSubdirectory("appre-test-").FullName;

    /// <summary>
    /// The repository's stubs/ folder, found above the test's output folder.
    /// </summary>
    public static string StubsFolder
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            {
                dir = dir.Parent!;
            }

            return Path.Combine(dir.FullName, "stubs");
        }
    }

    public void Set(string name, string? value)
    {
        _previous.TryAdd(name, Environment.GetEnvironmentVariable(name));
        Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>
    /// Points local app data at the temp folder (on Linux it follows XDG_DATA_HOME) and returns
    /// the "App-Re" folder under it.
    /// </summary>
    public string UseLocalAppData()
    {
        Set("XDG_DATA_HOME", Root);
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "App-Re");
    }

    public void Dispose()
    {
        foreach (var (name, value) in _previous)
        {
            Environment.SetEnvironmentVariable(name, value);
        }

        Directory.Delete(Root, true);
    }
}
