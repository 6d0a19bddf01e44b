/*
 * Tests FeedbackService against a local HttpListener. The feedback URL variable points the service
 * at the listener. One request is answered 200 and its JSON body is checked, then a 500 answer
 * must make SendAsync throw.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using WingetReinstallTool.Services;
using Xunit;

namespace WingetReinstallTool.Tests;

public class FeedbackServiceTests
{
    [Fact]
    public async Task SendDeliversTypeAndMessageAndAServerErrorThrows()
    {
        // Binding to port 0 lets the OS pick a free port. The probe is stopped at once so that
        // HttpListener can take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/feedback/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        using var env = new TestEnvironment();
        env.Set("APPRE_FEEDBACK_URL", url);

        // Answer is started before the send and awaited only afterwards, so the listener is
        // already waiting when the request arrives.
        var received = Answer(listener, 200);
        await FeedbackService.SendAsync("suggestion", "Dark mode, please \"soon\"");
        using var body = JsonDocument.Parse(await received);
        Assert.Equal("suggestion", body.RootElement.GetProperty("type").GetString());
        Assert.Equal("Dark mode, please \"soon\"", body.RootElement.GetProperty("message").GetString());

        // Only the 500 status matters here. EnsureSuccessStatusCode turns it into
        // HttpRequestException.
        _ = Answer(listener, 500);
        await Assert.ThrowsAsync<HttpRequestException>(() => FeedbackService.SendAsync("problem", "Crash"));
    }

    /// <summary>
    /// Answers the next request with the given status and returns its body.
    /// </summary>
    private static async Task<string> Answer(HttpListener listener, int status)
    {
        var context = await listener.GetContextAsync();
        using var reader = new StreamReader(context.Request.InputStream);
        var body = await reader.ReadToEndAsync();
        context.Response.StatusCode = status;
        context.Response.Close();
        return body;
    }
}
