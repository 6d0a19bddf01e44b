using System.Text;
using System.Text.Json;

namespace WingetReinstallTool.Services;

/// <summary>
/// Sends the feedback form to the feedback server as JSON.
/// </summary>
public static class FeedbackService
{
    /// <summary>
    /// Placeholder until a real endpoint exists; APPRE_FEEDBACK_URL overrides it.
    /// </summary>
    public const string DefaultEndpoint = "https://example.com/YOUR_FEEDBACK_ENDPOINT";

    private static readonly HttpClient Client = new();

    private static string Endpoint =>
        Environment.GetEnvironmentVariable("APPRE_FEEDBACK_URL") is { Length: > 0 } url ? url : DefaultEndpoint;

    /// <summary>
    /// Throws when the request fails or the server does not answer with a success status.
    /// </summary>
    public static async Task SendAsync(string type, string message)
    {
        // StringContent sends a Content-Length; JsonContent would be chunked, which not every
        // server reads.
        using var content = new StringContent(JsonSerializer.Serialize(new { type, message }), Encoding.UTF8, "application/json");
        using var response = await Client.PostAsync(Endpoint, content);
        response.EnsureSuccessStatusCode();
    }
}
