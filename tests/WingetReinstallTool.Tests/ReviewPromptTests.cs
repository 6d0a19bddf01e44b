/*
 * Tests ReviewPromptEligibility.ShouldShow over ReviewPromptState, the state's round trip through
 * ReviewPromptStore, and ReviewDestinationResolver. Every time is taken relative to a fixed Now,
 * so the 90-day snooze boundary can be hit to the tick.
 */
using WingetReinstallTool.Models;
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class ReviewPromptTests
{
    private static readonly DateTime Now = new(2026, 12, 13, 12, 0, 0);

    [Fact]
    public void PreviewAlwaysShowsAndNothingShowsBeforeAScript()
    {
        // With the second argument true, the prompt is expected to show even with NeverAskAgain
        // set. With it false and no script generated yet, the prompt must stay hidden.
        Assert.True(ReviewPromptEligibility.ShouldShow(new ReviewPromptState { NeverAskAgain = true }, true, Now));
        Assert.False(ReviewPromptEligibility.ShouldShow(new ReviewPromptState(), false, Now));
        Assert.True(ReviewPromptEligibility.ShouldShow(new ReviewPromptState { HasGeneratedRestoreScript = true }, false, Now));
    }

    [Fact]
    public void NeverAgainAfterRatingOrDontShowAgain()
    {
        // After a script, either ReviewRequested or NeverAskAgain is expected to keep the prompt
        // hidden.
        Assert.False(ReviewPromptEligibility.ShouldShow(
            new ReviewPromptState { HasGeneratedRestoreScript = true, ReviewRequested = true }, false, Now));
        Assert.False(ReviewPromptEligibility.ShouldShow(
            new ReviewPromptState { HasGeneratedRestoreScript = true, NeverAskAgain = true }, false, Now));
    }

    [Fact]
    public void SnoozeEndsExactlyAfterNinetyDays()
    {
        var state = new ReviewPromptState { HasGeneratedRestoreScript = true, LastPromptedAt = Now };

        // One tick short of 90 days after LastPromptedAt the prompt stays hidden. At exactly 90
        // days it shows.
        Assert.False(ReviewPromptEligibility.ShouldShow(state, false, Now.AddDays(90).AddTicks(-1)));
        Assert.True(ReviewPromptEligibility.ShouldShow(state, false, Now.AddDays(90)));
    }

    [Fact]
    public async Task SavedSnoozeLoadsBackAndStillWaitsNinetyDays()
    {
        using var env = new TestEnvironment();
        // Local app data is redirected to the temp root so the store writes there. appFolder is
        // the App-Re folder holding review-prompt.json.
        var appFolder = env.UseLocalAppData();
        await new ReviewPromptStore().SaveAsync(new ReviewPromptState { HasGeneratedRestoreScript = true, LastPromptedAt = Now });

        var loaded = new ReviewPromptStore().Load();

        Assert.False(ReviewPromptEligibility.ShouldShow(loaded, false, Now.AddDays(89)));
        Assert.True(ReviewPromptEligibility.ShouldShow(loaded, false, Now.AddDays(90)));

        // Overwriting every file with invalid JSON makes Load fail to parse. It must swallow the
        // error and return a fresh state, whose HasGeneratedRestoreScript is false.
        foreach (var file in Directory.GetFiles(appFolder))
        {
            File.WriteAllText(file, "{ corrupt");
        }

        Assert.False(new ReviewPromptStore().Load().HasGeneratedRestoreScript);
    }

    [Fact]
    public void StoreInstallsRateInTheStoreAndAllOthersOnVector()
    {
        Assert.Equal(ReviewDestination.MicrosoftStore, ReviewDestinationResolver.Resolve(true));
        Assert.Equal(ReviewDestination.Vector, ReviewDestinationResolver.Resolve(false));
        Assert.Equal(ReviewDestinationResolver.MicrosoftStoreReviewUri, ReviewDestinationResolver.GetReviewUri(ReviewDestination.MicrosoftStore));
        Assert.Equal(ReviewDestinationResolver.VectorReviewUrl, ReviewDestinationResolver.GetReviewUri(ReviewDestination.Vector));
        // A value that names no enum member is expected to give no URI.
        Assert.Null(ReviewDestinationResolver.GetReviewUri((ReviewDestination)99));
    }
}
