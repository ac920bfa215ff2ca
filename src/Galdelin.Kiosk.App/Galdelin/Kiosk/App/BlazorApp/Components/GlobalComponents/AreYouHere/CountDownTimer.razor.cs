/*
 * Draws a circular countdown as two SVG circles and a number, ticking down once a second from
 * DurationSeconds and invoking OnTimeout once after reaching zero. A PeriodicTimer loop started at
 * initialization decrements RemainingSeconds, recomputes the dash offset of the remaining-time
 * circle and rerenders through InvokeAsync. Dispose cancels the loop.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.AreYouHere;

public class CountDownTimer : BaseComponent
{
    /// <summary>
    /// Copied from DurationSeconds once, in OnInitialized; later parameter changes do not restart
    /// the count.
    /// </summary>
    private int RemainingSeconds;
    /// <summary>
    /// Length of stroke hidden: 0 at the start, rising to CircleLength when RemainingSeconds
    /// reaches 0.
    /// </summary>
    private double StrokeOffset;
    private PeriodicTimer _timer;
    private CancellationTokenSource _cts;

    protected override bool NeedSyncContext => false;

    [Parameter] public int DurationSeconds { get; set; } = 30;
    [Parameter] public EventCallback OnTimeout { get; set; }
    [Parameter] public int Size { get; set; } = 350;
    [Parameter] public double StrokeWidth { get; set; } = 16;
    [Parameter] public double ShadowBlur { get; set; } = 8;

    /// <summary>
    /// Unique per instance, so several timers on one page do not share a glow filter id.
    /// </summary>
    private string FilterId = $"glow-{Guid.NewGuid().ToString("N").Substring(0, 6)}";
    /// <summary>
    /// Subtracting the stroke width keeps the stroke inside Size. With the defaults, radius is (350
    /// - 16) / 2 = 167, centre is 175, and circle length is about 1049.3.
    /// </summary>
    private double Radius => (Size - StrokeWidth) / 2;
    private double Center => Size / 2.0;
    private double CircleLength => 2 * Math.PI * Radius;
    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in the CSS values under any current
    /// culture.
    /// </summary>
    private string CircleLengthStr => CircleLength.ToString(CultureInfo.InvariantCulture);
    private string StrokeOffsetStr => StrokeOffset.ToString(CultureInfo.InvariantCulture);
    private string SizePx => $"{Size}px";
    private string NumberSizePx => $"{(int)(Size * 0.72)}px";
    private string FontSizePx => $"{(int)(Size * 0.43)}px";
    private string SvgViewBox => $"0 0 {Size} {Size}";

    protected override void OnInitialized()
    {
        RemainingSeconds = DurationSeconds;
        UpdateStroke();

        _cts = new CancellationTokenSource();
        _timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        // The loop is not awaited; its own catch blocks handle cancellation and log other errors.
        _ = RunTimerAsync(_cts.Token);
    }

    private async Task RunTimerAsync(CancellationToken token)
    {
        try
        {
            while (await _timer.WaitForNextTickAsync(token))
            {
                // OnTimeout fires one tick after the display shows 0. With a duration of 30, the
                // number reaches 0 at about 30 s and OnTimeout runs at about 31 s.
                if (RemainingSeconds > 0)
                {
                    RemainingSeconds--;
                    await InvokeAsync(() =>
                    {
                        UpdateStroke();
                        StateHasChanged();
                    });
                }
                else
                {
                    // The break ends the loop, so OnTimeout is raised only once per instance.
                    await InvokeAsync(async () => await OnTimeout.InvokeAsync());
                    break;
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Error in CountDownTimer: {ex}");
        }
    }

    private void UpdateStroke()
    {
        // Example: duration 30 with 10 remaining gives 1049.3 × (1 − 10/30) ≈ 699.5, so one third
        // of the ring stays drawn.
        StrokeOffset = CircleLength * (1 - (double)RemainingSeconds / DurationSeconds);
    }

    public override void Dispose()
    {
        // Cancelling ends a pending WaitForNextTickAsync through OperationCanceledException, which
        // the loop swallows; only then are the timer and token source disposed.
        _cts?.Cancel();
        _timer?.Dispose();
        _cts?.Dispose();

        base.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "are-you-here-circle-container");
        builder.AddAttribute(2, "style", $"width:{SizePx};height:{SizePx}; overflow: visible;");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "countdown-timer");
        builder.AddAttribute(5, "style", $"width:{SizePx};height:{SizePx};");

        builder.OpenElement(6, "svg");
        builder.AddAttribute(7, "class", "countdown-circle");
        builder.AddAttribute(8, "width", SizePx);
        builder.AddAttribute(9, "height", SizePx);
        builder.AddAttribute(10, "viewBox", SvgViewBox);
        builder.AddAttribute(11, "preserveAspectRatio", "xMidYMid meet");
        builder.AddAttribute(12, "style", "overflow: visible;");

        builder.OpenElement(13, "defs");
        builder.OpenElement(14, "filter");
        builder.AddAttribute(15, "id", FilterId);
        builder.AddAttribute(16, "x", "-50%");
        builder.AddAttribute(17, "y", "-50%");
        builder.AddAttribute(18, "width", "200%");
        builder.AddAttribute(19, "height", "200%");
        builder.OpenElement(20, "feGaussianBlur");
        builder.AddAttribute(21, "stdDeviation", ShadowBlur);
        builder.AddAttribute(22, "result", "blur");
        builder.CloseElement();
        // Merges the blurred copy under the original stroke, which produces the glow referenced by
        // FilterId.
        builder.AddMarkupContent(23, "<feMerge><feMergeNode in=\"blur\"></feMergeNode><feMergeNode in=\"SourceGraphic\"></feMergeNode></feMerge>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "circle");
        builder.AddAttribute(25, "class", "countdown-path-elapsed");
        builder.AddAttribute(26, "r", Radius);
        builder.AddAttribute(27, "cx", Center);
        builder.AddAttribute(28, "cy", Center);
        builder.AddAttribute(29, "stroke-width", StrokeWidth);
        builder.CloseElement();

        builder.OpenElement(30, "circle");
        builder.AddAttribute(31, "class", "countdown-path-remaining");
        builder.AddAttribute(32, "r", Radius);
        builder.AddAttribute(33, "cx", Center);
        builder.AddAttribute(34, "cy", Center);
        builder.AddAttribute(35, "stroke-width", StrokeWidth);
        // A dash array equal to the circumference makes one dash cover the whole ring, and the
        // offset slides it so that only the remaining share is visible.
        builder.AddAttribute(36, "style", $"stroke-dasharray:{CircleLengthStr}; stroke-dashoffset:{StrokeOffsetStr}; filter:url(#{FilterId});");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "countdown-number");
        builder.AddAttribute(39, "style", $"width:{NumberSizePx};height:{NumberSizePx};font-size:{FontSizePx};");
        builder.AddContent(40, RemainingSeconds);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
