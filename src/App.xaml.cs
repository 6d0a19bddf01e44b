/*
 * Starts the WinUI app and decides from the command-line arguments whether to run headless or open
 * a window. A parsed uninstall-test request writes a batch script and ends the process with that
 * run's status code, before any window exists. Otherwise the app records the review-prompt preview
 * flag and shows the main window.
 */
using Microsoft.UI.Xaml;
using WingetReinstallTool.Services;

namespace WingetReinstallTool;

public partial class App : Application
{
    private Window? _window;

    internal bool IsReviewPromptPreviewMode { get; private set; }

    public App()
    {
        InitializeComponent();
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        var commandLineArgs = Environment.GetCommandLineArgs();
        var cliRequest = UninstallTestCli.TryParse(commandLineArgs);
        if (cliRequest is not null)
        {
            // The process ends here with the value from the generator run: 0 if the script was
            // written, 1 if not.
            Environment.Exit(RunGenerateUninstallTest(cliRequest));
            return;
        }

        // Every argument is checked, including the executable path, and the match ignores case.
        IsReviewPromptPreviewMode = commandLineArgs
            .Any(argument => string.Equals(argument, "--test-review-prompt", StringComparison.OrdinalIgnoreCase));

        _window = new MainWindow();
        _window.Activate();
    }

    private static int RunGenerateUninstallTest(UninstallTestCli.Request request)
    {
        try
        {
            var apps = UninstallTestCli.ParseAppArguments(request.AppArguments);
            if (apps.Count == 0)
            {
                Console.Error.WriteLine("--generate-uninstall-test requires at least one 'provider:id' argument.");
                return 1;
            }

            var content = UninstallScriptGenerator.GenerateBat(apps);
            // With no output path given, the script goes next to the application binaries.
            var outputPath = request.OutputPath
                             ?? Path.Combine(AppContext.BaseDirectory, "Uninstall-generated.bat");
            File.WriteAllText(outputPath, content, ScriptGenerator.BatFileEncoding);
            Console.WriteLine($"Generated uninstall test script for {apps.Count} app(s) at: {outputPath}");
            return 0;
        }
        catch (Exception ex)
        {
            // Any failure, whether parsing, generating or writing, is reported on stderr and
            // turned into exit code 1.
            Console.Error.WriteLine($"Failed to generate uninstall test script: {ex.Message}");
            return 1;
        }
    }
}
