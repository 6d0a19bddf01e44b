namespace WingetReinstallTool.Models;

/// <summary>
/// What the review prompt remembers between runs; ReviewPromptEligibility decides from it.
/// </summary>
public class ReviewPromptState
{
    public bool HasGeneratedRestoreScript { get; set; }

    public bool ReviewRequested { get; set; }

    public bool NeverAskAgain { get; set; }

    /// <summary>
    /// When the user last chose "Not now"; null when never.
    /// </summary>
    public DateTime? LastPromptedAt { get; set; }
}
