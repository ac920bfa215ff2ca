using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

/// <summary>
/// Debian's Chromium, headless, on a page of the kiosk, driven over its DevTools protocol: the
/// screens' tests read the pages as the kiosk's window shows them and tap them as a user does.
/// </summary>
public sealed class Browser : IAsyncDisposable
{
    /// <summary>
    /// The kiosk's window on README's 1920x1080 display: the 1280x1024 design at the largest zoom
    /// the screen holds, 105%, rounded up (PhotinoUI/WindowManager.GetScaledDesignSize).
    /// </summary>
    public const int WindowWidth = 1344, WindowHeight = 1076;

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
                     "--remote-debugging-port=0", $"--user-data-dir={profile}", $"--window-size={WindowWidth},{WindowHeight}", "about:blank" })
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
        await browser.SendAsync("Emulation.setDeviceMetricsOverride", new JsonObject
        {
            ["width"] = WindowWidth, ["height"] = WindowHeight, ["deviceScaleFactor"] = 1, ["mobile"] = false,
        });
        await browser.SendAsync("Page.navigate", new JsonObject { ["url"] = url });
        await browser.WaitForAsync("location.href !== 'about:blank' && document.readyState === 'complete' && !!document.body", "the page loaded");
        return browser;
    }

    /// <summary>Opens the kiosk's start page, then the service menu as an engineer does: three taps on the header's logo.</summary>
    public static async Task<Browser> OpenServiceMenuAsync(string kioskUrl)
    {
        Browser browser = await OpenAsync(kioskUrl + "/");
        try
        {
            // Taps made while the page's circuit still connects are lost, and a menu opened while the
            // start page still hands over to the catalogue is closed by it: the engineer taps again.
            async Task<bool> Shown() => await browser.EvalAsync("location.pathname.includes('/ServiceMenu')") is JsonValue value && value.TryGetValue(out bool shown) && shown;
            for (int attempt = 0; attempt < 5; attempt++)
            {
                for (int i = 0; i < 3; i++)
                    await browser.TapSelectorAsync("button.main-header-logo-image-margin");
                for (int i = 0; i < 20; i++, await Task.Delay(250))
                    if (await Shown())
                    {
                        await Task.Delay(2000);
                        if (await Shown())
                            return browser;
                        break;
                    }
            }
            return browser;
        }
        catch
        {
            await browser.DisposeAsync();
            throw;
        }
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

    /// <summary>
    /// Taps as a finger does: the mouse pressed and released at the centre of the element the
    /// script gives (an expression, null while there is none), once the element at that point is
    /// that element or inside it. Fails when the element is not found in time, or stays out of the
    /// window or under another element, as no user could tap it there.
    /// </summary>
    public async Task TapElementAsync(string element, string what, int seconds = 30)
    {
        string script = $$"""
            (() => {
              const visible = e => e.checkVisibility({ checkVisibilityCSS: true, visibilityProperty: true });
              const el = {{element}};
              if (!el) return null;
              const box = el.getBoundingClientRect(), x = box.left + box.width / 2, y = box.top + box.height / 2;
              const at = document.elementFromPoint(x, y);
              return { x, y, reached: !!at && el.contains(at), seen: `${at ? at.outerHTML.slice(0, 300) : 'nothing, out of the window'}`
                + ` at (${Math.round(x)}, ${Math.round(y)}) of ${innerWidth}x${innerHeight}; its box ${Math.round(box.width)}x${Math.round(box.height)}` };
            })()
            """;
        string seen = null;
        for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(250))
        {
            if (await EvalAsync(script) is not JsonObject found)
                continue;
            if ((bool)found["reached"])
            {
                foreach (string type in new[] { "mousePressed", "mouseReleased" })
                    await SendAsync("Input.dispatchMouseEvent", new JsonObject
                    {
                        ["type"] = type, ["x"] = (double)found["x"], ["y"] = (double)found["y"], ["button"] = "left", ["clickCount"] = 1,
                    });
                return;
            }
            seen = (string)found["seen"];
        }
        Assert.Fail(seen == null ? $"{what} not found in {seconds} s; the page shows:\n{await TextAsync()}"
            : $"{what} is not there to tap: the point at its centre shows {seen}");
    }

    /// <summary>Taps the innermost visible, enabled element whose text is the text given.</summary>
    public Task TapAsync(string text) => TapInAsync("body", text);

    /// <summary>Taps the first visible, enabled element the CSS selector finds.</summary>
    public Task TapSelectorAsync(string selector) => TapElementAsync($$"""
        [...document.querySelectorAll({{JsonSerializer.Serialize(selector)}})].find(e => visible(e) && !e.disabled)
        """, $"'{selector}'");

    /// <summary>Taps the innermost visible, enabled element showing the text inside the first visible element the selector finds.</summary>
    public Task TapInAsync(string selector, string text) => TapElementAsync($$"""
        (() => {
          const scope = [...document.querySelectorAll({{JsonSerializer.Serialize(selector)}})].find(visible);
          const all = !scope ? [] : [...scope.querySelectorAll('*')].filter(e => visible(e)
            && (e.innerText || '').trim() === {{JsonSerializer.Serialize(text)}} && !e.closest(':disabled'));
          return all.find(e => ![...e.children].some(c => all.includes(c))) || all[0];
        })()
        """, $"'{text}' in '{selector}'");

    /// <summary>
    /// Taps a visible, enabled button showing the text: the first, or the last (a popup's, above
    /// the page's own).
    /// </summary>
    public Task TapButtonAsync(string text, bool last = false) => TapElementAsync($$"""
        [...document.querySelectorAll('button')].filter(b => visible(b) && !b.disabled && b.innerText.trim() === {{JsonSerializer.Serialize(text)}})
          .at({{(last ? -1 : 0)}})
        """, $"an enabled button '{text}'");

    /// <summary>Taps the service menu's tab (its text after the badge of a count).</summary>
    public Task TapTabAsync(string tab) => TapElementAsync($$"""
        [...document.querySelectorAll('.tab-menu-button')].find(e => e.innerText.trim().endsWith({{JsonSerializer.Serialize(tab)}}))
        """, $"the tab '{tab}'", 20);

    /// <summary>
    /// Taps until the page shows the text: the catalogue is drawn again whenever the payments
    /// receiver's state changes, which may swallow a tap that came just before.
    /// </summary>
    public async Task TapUntilShownAsync(string tap, string shown)
    {
        for (int attempt = 0; attempt < 5; attempt++)
        {
            await TapAsync(tap);
            for (int i = 0; i < 20; i++, await Task.Delay(250))
                if ((await TextAsync()).Contains(shown, StringComparison.Ordinal)) return;
        }
        await WaitForTextAsync(shown, 1);
    }

    /// <summary>
    /// Taps the on-screen keyboard's keys (number or letter keys, the wide key for a space) one by
    /// one, each once the key before it has been sent.
    /// </summary>
    public async Task PressKeysAsync(string keys)
    {
        foreach (char key in keys)
        {
            await TapElementAsync($$"""
                (() => {
                  const want = {{JsonSerializer.Serialize(key.ToString().Trim())}};
                  return [...document.querySelectorAll('button.number-key, button.text-key')].find(b => visible(b)
                    && (want === '' ? b.className.includes('white-space')
                        : (b.firstElementChild?.firstChild?.textContent || '').trim().toLowerCase() === want.toLowerCase()));
                })()
                """, $"the key '{key}'", 10);
            await Task.Delay(300);
        }
    }

    /// <summary>Types the text on the page's on-screen keyboard.</summary>
    public Task TypeAsync(string text) => PressKeysAsync(text);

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
