/*
 * Turns whether the app came from the Microsoft Store into a review destination, then into the URI
 * to open for that destination. Neither step keeps any state.
 */
using WingetReinstallTool.Models;

namespace WingetReinstallTool.Services;

/// <summary>
/// アプリの配布元から、評価依頼の遷移先を決める純粋関数クラス。
/// </summary>
public static class ReviewDestinationResolver
{
    public const string MicrosoftStoreReviewUri = "ms-windows-store://review/?ProductId=YOUR_STORE_PRODUCT_ID";

    public const string VectorReviewUrl = "https://comment.vector.co.jp/comment.php/YOUR_VECTOR_SOFTWARE_ID#edit";

    public static ReviewDestination Resolve(bool isMicrosoftStoreInstall)
    {
        return isMicrosoftStoreInstall ? ReviewDestination.MicrosoftStore : ReviewDestination.Vector;
    }

    public static string? GetReviewUri(ReviewDestination destination)
    {
        // Any destination not listed here, and a blank Vector URL, give null, which callers need
        // to check before opening it.
        return destination switch
        {
            ReviewDestination.MicrosoftStore => MicrosoftStoreReviewUri,
            ReviewDestination.Vector => string.IsNullOrWhiteSpace(VectorReviewUrl) ? null : VectorReviewUrl,
            _ => null,
        };
    }
}
