using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Galdelin.Kiosk.Tests.Api;

/// <summary>
/// stubs/ProcessingServer, built with the tests, started on a free port of the test's own.
/// </summary>
public sealed class ProcessingStandIn : IAsyncDisposable
{
    private readonly Process _process;
    private bool _stopped;

    private ProcessingStandIn(Process process, string url)
    {
        _process = process;
        Url = url;
        Http = new HttpClient { BaseAddress = new Uri(url) };
    }

    public string Url { get; }
    public string ApiUrl => Url + "/api/";
    public HttpClient Http { get; }

    /// <param name="args">More of the stand-in's options, e.g. "--smtp", "127.0.0.1:2525".</param>
    public static async Task<ProcessingStandIn> StartAsync(params string[] args)
    {
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "ProcessingServer")))
            dir = Path.GetDirectoryName(dir);
        string dll = Directory.GetFiles(Path.Combine(dir, "stubs", "ProcessingServer", "bin"), "ProcessingServer.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        string url = TestPaths.FreeUrl().Replace("localhost", "127.0.0.1");
        var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url} {string.Join(' ', args)}") { RedirectStandardOutput = true, RedirectStandardError = true });
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        var standIn = new ProcessingStandIn(process, url);
        for (int i = 0; ; i++)
        {
            try
            {
                await standIn.Http.GetStringAsync("/api/v1.0/Kiosk/Update/Ping");
                return standIn;
            }
            catch (HttpRequestException) when (i < 100)
            {
                await Task.Delay(200);
            }
        }
    }

    /// <summary>The bodies the stand-in kept for routes ending with the given text.</summary>
    public async Task<JsonNode[]> ReceivedAsync(string route) =>
        (await Http.GetFromJsonAsync<string[]>($"/stub/received?route={Uri.EscapeDataString(route)}"))
        .Select(b => JsonNode.Parse(b, new JsonNodeOptions { PropertyNameCaseInsensitive = true })).ToArray();

    /// <summary>Stops the stand-in; a test that stopped it before its kiosk may stop it again.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_stopped)
            return;
        _stopped = true;
        Http.Dispose();
        _process.Kill();
        await _process.WaitForExitAsync();
        _process.Dispose();
    }
}
