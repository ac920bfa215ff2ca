using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Galdelin.Kiosk.Tests.Screens3;

/// <summary>
/// Debian's Chromium, headless, on a page of the kiosk, driven over its DevTools protocol: the
/// screens' tests read and tap the pages as the kiosk's window shows them.
/// </summary>
public sealed class Browser : IAsyncDisposable
{
    private readonly Process _process;
    private readonly string _profile;
    private readonly ClientWebSocket _socket = new();
    private int _id;

    private Browser(Process process, string profile)
    {
        _process = process;
        _profile = profile;
    }

    public static async Task<Browser> OpenAsync(string url)
    {
        string profile = Path.Combine(Path.GetTempPath(), "kiosk-tests-browser", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(profile);
        var info = new ProcessStartInfo("chromium") { RedirectStandardError = true, RedirectStandardOutput = true };
        foreach (string arg in new[] { "--headless=new", "--no-sandbox", "--disable-gpu", "--no-first-run",
                     "--remote-debugging-port=0", $"--user-data-dir={profile}", "--window-size=1920,1080", url })
            info.ArgumentList.Add(arg);
        var browser = new Browser(Process.Start(info), profile);
        browser._process.ErrorDataReceived += (_, _) => { };
        browser._process.OutputDataReceived += (_, _) => { };
        browser._process.BeginErrorReadLine();
        browser._process.BeginOutputReadLine();

        string portFile = Path.Combine(profile, "DevToolsActivePort");
        // The file is there before its port is written in it.
        for (int i = 0; i < 200 && !(File.Exists(portFile) && File.ReadAllLines(portFile).Length > 0); i++)
            await Task.Delay(100);
        string port = File.ReadAllLines(portFile)[0];
        using var http = new HttpClient();
        JsonArray pages = null;
        for (int i = 0; i < 100 && (pages == null || pages.Count == 0); i++)
        {
            pages = new JsonArray(JsonNode.Parse(await http.GetStringAsync($"http://127.0.0.1:{port}/json/list"))!
                .AsArray().Where(p => (string)p!["type"] == "page").Select(p => p!.DeepClone()).ToArray());
            if (pages.Count == 0) await Task.Delay(100);
        }
        await browser._socket.ConnectAsync(new Uri((string)pages![0]!["webSocketDebuggerUrl"]), CancellationToken.None);
        await browser.WaitForAsync("document.readyState === 'complete' && !!document.body", "the page loaded");
        return browser;
    }

    /// <summary>The value of a script run in the page (promises awaited).</summary>
    public async Task<JsonNode> EvalAsync(string expression)
    {
        JsonNode result = await SendAsync("Runtime.evaluate", new JsonObject
        {
            ["expression"] = expression, ["returnByValue"] = true, ["awaitPromise"] = true,
        });
        return result?["result"]?["value"];
    }

    public async Task<string> TextAsync() => (string)await EvalAsync("document.body ? document.body.innerText : ''") ?? string.Empty;

    /// <summary>Waits until the page shows the text; fails with what the page shows instead.</summary>
    public async Task WaitForTextAsync(string text, int seconds = 60)
    {
        string shown = string.Empty;
        for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(250))
        {
            shown = await TextAsync();
            if (shown.Contains(text, StringComparison.Ordinal)) return;
        }
        Assert.Fail($"'{text}' not shown in {seconds} s; the page shows:\n{shown}");
    }

    /// <summary>Waits until a script run in the page gives true.</summary>
    public async Task WaitForAsync(string condition, string what, int seconds = 60)
    {
        for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(250))
            if (await EvalAsync(condition) is JsonValue value && value.TryGetValue(out bool done) && done) return;
        Assert.Fail($"{what} not seen in {seconds} s; the page shows:\n{await EvalAsync("document.body ? document.body.outerHTML : ''")}");
    }

    /// <summary>Taps (pointer down, up and click) the innermost visible element whose text is the text given.</summary>
    public async Task TapAsync(string text)
    {
        string script = $$"""
            (() => {
              const want = {{JsonSerializer.Serialize(text)}};
              const all = [...document.querySelectorAll('body *')].filter(e => e.offsetParent !== null
                && (e.innerText || '').trim() === want);
              const el = all.find(e => ![...e.children].some(c => all.includes(c))) || all[0];
              if (!el) return false;
              for (const type of ['pointerdown', 'mousedown', 'pointerup', 'mouseup'])
                el.dispatchEvent(new MouseEvent(type, { bubbles: true }));
              el.click();
              return true;
            })()
            """;
        for (int i = 0; i < 40; i++, await Task.Delay(250))
            if ((bool)await EvalAsync(script)) return;
        Assert.Fail($"nothing to tap showing '{text}'; the page shows:\n{await TextAsync()}");
    }

    private async Task<JsonNode> SendAsync(string method, JsonObject parameters)
    {
        int id = ++_id;
        byte[] message = Encoding.UTF8.GetBytes(new JsonObject { ["id"] = id, ["method"] = method, ["params"] = parameters }.ToJsonString());
        await _socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
        var buffer = new byte[1 << 16];
        while (true)
        {
            using var text = new MemoryStream();
            WebSocketReceiveResult received;
            do
            {
                received = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                text.Write(buffer, 0, received.Count);
            } while (!received.EndOfMessage);
            JsonNode reply = JsonNode.Parse(text.ToArray());
            if ((int?)reply?["id"] == id)
                return reply["result"];
        }
    }

    public async ValueTask DisposeAsync()
    {
        try { _socket.Abort(); } catch { }
        try { _process.Kill(true); await _process.WaitForExitAsync(); } catch { }
        try { Directory.Delete(_profile, true); } catch { }
    }
}
