/*
 * Decides whether to show the review prompt. Apart from preview mode, a restore script must have
 * been generated and no review or opt-out recorded.
 */
using System;
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

public static class ReviewPromptEligibility
{
    private static readonly TimeSpan SnoozePeriod = TimeSpan.FromDays(90);

    public static bool ShouldShow(ReviewPromptState state, bool isPreviewMode, DateTime now)
    {
        // プレビュー時は他条件を無視して常に表示する。
        if (isPreviewMode)
        {
            return true;
        }

        if (!state.HasGeneratedRestoreScript || state.ReviewRequested || state.NeverAskAgain)
        {
            return false;
        }

        if (state.LastPromptedAt is { } last)
        {
            // The comparison is inclusive, so a prompt shown on day 0 can appear again from day 90
            // onward.
            return now >= last + SnoozePeriod;
        }

        return true;
    }
}
