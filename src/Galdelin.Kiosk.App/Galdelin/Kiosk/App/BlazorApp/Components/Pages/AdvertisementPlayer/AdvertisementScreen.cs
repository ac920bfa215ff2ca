/*
 * Plays the playlist one item at a time. LoadNext asks PlayListService for the next file and
 * renders it as an img or as a muted autoplay video, then moves on when a video ends, a video
 * errors or an image timer expires. _cts belongs to the current item and is replaced on every
 * advance. _ctsPage lasts as long as the page; when disposal or the browser unload callback
 * cancels it, the watchdog is unregistered and the JS unload handler stops. Files that fail three
 * times without a completed play are excluded from the playlist.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

using Galdelin.Kiosk.AdvertisementPlayer.Services;
using Galdelin.Kiosk.Data.Model.Ad;
using Galdelin.Kiosk.Utilities.Common.FileHelpers;
using Galdelin.Kiosk.App.BlazorApp.Services.Health;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.AdvertisementPlayer;

[Route("/player")]
[Layout(typeof(BaseLayout))]
public class AdvertisementScreen : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Scoped CSS attribute, added with no value to each element so that isolated styles match it.
    /// </summary>
    private const string CssScope = "b-6o3x4wdv15";

    [Inject]
    private ILogger<AdvertisementScreen> Logger { get; set; }

    [Inject]
    public PlayListService PlayListService { get; set; }

    [Inject]
    public IJSRuntime JS { get; set; }

    [Inject]
    public IFrontendWatchdogExtended FrontendWatchdog { get; set; } = null!;

    public static string WindowKey => "AdvertisementPlayerWindow";

    protected CancellationToken Token { get; private set; }

    private ElementReference _videoRef;
    private CancellationTokenSource _ctsPage = new();
    private DotNetObjectReference<AdvertisementScreen>? _selfRef;

    protected Playlist currentMedia;
    private CancellationTokenSource _cts;
    private bool _allwaysInvokePlayVideo = true;
    protected bool isCurrentMediaImage;
    private readonly Dictionary<string, int> _errorCounts = new();

    public AdvertisementScreen()
    {
        Token = _ctsPage.Token;
    }

    /// <summary>
    /// SetKey on the file name makes Blazor replace the media element when the file changes. When
    /// the same file comes twice in a row the element is kept, which is why LoadNext asks JS to
    /// play it again. The captured reference is the element the videoHelper calls act on.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "player-wrapper");
        builder.AddAttribute(2, CssScope);

        if (currentMedia is not null)
        {
            if (isCurrentMediaImage)
            {
                builder.OpenElement(3, "img");
                builder.AddAttribute(4, "src", currentMedia.FileName);
                builder.AddAttribute(5, "class", "media-content");
                builder.AddAttribute(6, CssScope);
                builder.SetKey(currentMedia.FileName);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(7, "video");
                builder.AddAttribute(8, "class", "media-content");
                builder.AddAttribute(9, "autoplay");
                builder.AddAttribute(10, "muted");
                builder.AddAttribute(11, "preload", "metadata");
                builder.AddAttribute(12, "onended",
                    EventCallback.Factory.Create<EventArgs>(this, () => VideoEnded()));
                builder.AddAttribute(13, "onerror",
                    EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, HandleError));
                builder.AddAttribute(14, "src", currentMedia.FileName);
                builder.AddAttribute(15, CssScope);
                builder.SetKey(currentMedia.FileName);
                builder.AddElementReferenceCapture(16, value => _videoRef = value);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// On first render the unload handler and the watchdog are registered before playback starts.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        base.OnAfterRender(firstRender);

        if (firstRender)
        {
            await RegisterUnloadHanderAsync();
            await RegisterWatchdogAsync();
            await LoadNext();
        }
    }

    /// <summary>
    /// Cancelling and disposing the previous source stops a pending image timer or file request
    /// before the next one starts. A null file ends the loop, because nothing schedules another
    /// call.
    /// </summary>
    protected async Task LoadNext()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        try
        {
            // Логу повідомлень про те що зупинили плеєр не має бути
            // З таймаутами працюючими в іншому треді теж саме
            Playlist lastMedia = currentMedia;

            currentMedia = await PlayListService.GetNextFileAsync(_cts.Token);

            if (currentMedia == null)
            {
                return;
            }

            isCurrentMediaImage = IsImageExtension.IsImageByExtension(currentMedia.FileName);
            await InvokeAsync(StateHasChanged);

            if (!isCurrentMediaImage)
            {
                // _allwaysInvokePlayVideo starts true and is not changed here, so play is
                // requested for every video.
                if (lastMedia?.FileName == currentMedia.FileName || _allwaysInvokePlayVideo)
                {
                    await PlayVideoAsync();
                }
            }

            if (isCurrentMediaImage)
            {
                // The timer runs off the renderer and comes back through InvokeAsync. Example: an
                // ImageDisplayDuration of 5 gives a 5000 ms delay, and null gives 30 s.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay((currentMedia.ImageDisplayDuration ?? 30) * 1000, _cts.Token);

                        await InvokeAsync(LoadNext);
                    }
                    catch (OperationCanceledException) { }
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Просто вихід, не логуємо скасування
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Помилка при завантаженні медіа: {ex.Message}");

            var token = _cts.Token;
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(30 * 1000, token);

                    await InvokeAsync(LoadNext);
                }
                catch (OperationCanceledException) { }
            });
        }
    }

    /// <summary>
    /// Counts errors per file name. Example: the first and second errors log a warning and keep the
    /// file; the third excludes it and clears its count. Playback always moves on to the next item.
    /// </summary>
    protected async Task HandleError(EventArgs args)
    {
        if (currentMedia is not null)
        {
            string fileName = currentMedia.FileName;

            if (!_errorCounts.ContainsKey(fileName))
            {
                _errorCounts[fileName] = 0;
            }

            _errorCounts[fileName]++;

            if (_errorCounts[fileName] >= 3)
            {
                Logger.LogWarning(
                    $"Браузер не може відтворити це відео ({fileName})!\n" +
                    $"Файл: {fileName} буде виключено із списку відтворення після 3 спроб.");

                PlayListService.ExcludeFileFromPlayList(currentMedia);

                _errorCounts.Remove(fileName);
            }
            else
            {
                Logger.LogWarning(
                    $"Помилка відтворення ({fileName}), спроба {_errorCounts[fileName]} з 3. " +
                    $"Файл поки що лишається у списку.");
            }
        }

        await LoadNext();
    }

    /// <summary>
    /// A video that plays to the end clears its error count, so only errors with no completed play
    /// in between add up to the limit.
    /// </summary>
    protected async Task VideoEnded()
    {
        if (currentMedia is not null)
        {
            var fileName = currentMedia.FileName;

            if (_errorCounts.ContainsKey(fileName))
            {
                _errorCounts.Remove(fileName);
            }
        }

        await LoadNext();
    }

    /// <summary>
    /// Cancels both the item source and the page source. Cancelling the page source runs the Token
    /// registrations.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_cts != null)
        {
            await _cts.CancelAsync();
            _cts.Dispose();
        }

        if (_ctsPage != null)
        {
            await _ctsPage.CancelAsync();
            _ctsPage.Dispose();
        }

        _selfRef?.Dispose();
    }

    private async Task PlayVideoAsync()
    {
        await InvokeJsVoidSafe("videoHelper.play", _videoRef);
    }

    private async Task PauseVideoAsync()
    {
        await InvokeJsVoidSafe("videoHelper.pause", _videoRef);
    }

    private async Task RestartVideoAsync()
    {
        await InvokeJsVoidSafe("videoHelper.restart", _videoRef);
    }

    private async Task LoadVideoAsync()
    {
        await InvokeJsVoidSafe("videoHelper.load", _videoRef);
    }

    /// <summary>
    /// Exceptions thrown while starting the call are logged, and a completed task is returned
    /// instead.
    /// </summary>
    protected ValueTask InvokeJsVoidSafe(string identifier, params object?[]? args)
    {
        try
        {
            return JS.InvokeVoidAsync(identifier, args);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Помилка при виклику JS: {ex.Message}");
        }

        return ValueTask.CompletedTask;
    }

    private async Task RegisterWatchdogAsync()
    {
        try
        {
            await FrontendWatchdog.RegisterWindowAsync(WindowKey, JS);
            Token.Register(async () =>
            {
                await FrontendWatchdog.UnregisterWindowAsync(WindowKey);
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Помилка при реєстрації FrontendWatchdog: {ex.Message}");
        }
    }

    /// <summary>
    /// Passes a reference to this component so the JS handler can call OnUnloaded. The handler is
    /// stopped when Token is cancelled.
    /// </summary>
    private async Task RegisterUnloadHanderAsync()
    {
        try
        {
            _selfRef = DotNetObjectReference.Create(this);
            await InvokeJsVoidSafe("unloadHandler.initialize", _selfRef);
            Token.Register(() =>
            {
                _ = InvokeJsVoidSafe("unloadHandler.stop");
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Помилка при реєстрації FrontendWatchdog: {ex.Message}");
        }
    }

    [JSInvokable]
    public async Task OnUnloaded()
    {
        try
        {
            _ = _ctsPage.CancelAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"OnUnloaded: {ex.Message}");
        }
    }
}
