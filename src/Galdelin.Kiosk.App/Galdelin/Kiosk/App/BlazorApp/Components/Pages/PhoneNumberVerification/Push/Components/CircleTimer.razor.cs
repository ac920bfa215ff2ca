/*
 * Draws a circular countdown that shrinks an SVG ring once per second and tells its parent when
 * time is nearly up and when it has run out. OnInitialized seeds RemainingSeconds from
 * DurationSeconds and starts RunTimerAsync in the background. Each tick lowers the count,
 * refreshes TimeIsEnding and the ring offset, and re-renders through InvokeAsync. When a tick
 * finds no time left, TimeIsEnd is raised through TimeIsEndChanged and OnTimeout, and the loop
 * stops. BuildRenderTree only shows what the loop last stored in RemainingSeconds, StrokeOffset,
 * TimeIsEnding and TimeIsEnd, and Dispose ends the loop by cancelling the token and releasing the
 * timer.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Components;
public class CircleTimer : BaseComponent
{
    
    /// <summary>
    /// Raised once, after TimeIsEndChanged, on the tick that finds no time left; a callback that
    /// was never assigned does nothing.
    /// </summary>
    [Parameter] 
    public EventCallback OnTimeout { get; set; }
    
    /// <summary>
    /// Total countdown length in seconds. It is read when the component initialises and is used as
    /// the divisor of the ring's progress on every stroke update.
    /// </summary>
    [Parameter] 
    public int DurationSeconds { get; set; } = 30;
    /// <summary>
    /// The component sets this itself once RemainingSeconds is 10 or less and reports it through
    /// TimeIsEndingChanged; it switches the ring and the clock icon to their ending classes.
    /// </summary>
    [Parameter] 
    public bool TimeIsEnding { get; set; }
    [Parameter] 
    public EventCallback<bool> TimeIsEndingChanged { get; set; }
    /// <summary>
    /// Once true, the stop-frame image and TimerEndMessage replace the animation and TimerMessage.
    /// </summary>
    [Parameter] 
    public bool TimeIsEnd { get; set; }
    [Parameter] 
    public EventCallback<bool> TimeIsEndChanged { get; set; }
    
    /// <summary>
    /// Pixel width and height of the whole dial; the radius, centre and view box are all derived
    /// from it.
    /// </summary>
    [Parameter] 
    public int Size { get; set; } = 350;
    [Parameter] 
    public double StrokeWidth { get; set; } = 16;
    [Parameter] 
    public double ShadowBlur { get; set; } = 8;
    
    [Parameter] 
    public string GifUrl { get; set; }
    [Parameter] 
    public string GifStopFrameUrl { get; set; }
    /// <summary>
    /// Pixels taken off Size for the centred image; for example, Size 300 with GifOffset 17 gives a
    /// 283px square.
    /// </summary>
    [Parameter] 
    public int GifOffset { get; set; } = 30;

    [Parameter]
    public RenderFragment TimerMessage { get; set; }
    
    [Parameter]
    public RenderFragment TimerEndMessage { get; set; }
    
    /// <summary>
    /// Rendered inside both svg elements, before their circles.
    /// </summary>
    [Parameter]
    public RenderFragment Defs { get; set; }
    
    [Parameter]
    public string FillColor { get; set; }
    

    
    private string FilterId = $"glow-{Guid.NewGuid().ToString("N").Substring(0, 6)}";

    /// <summary>
    /// Added as a valueless attribute to every element this component renders.
    /// </summary>
    private const string ScopeAttribute = "b-2hb2x2rvdx";

    /// <summary>
    /// The stroke is centred on the circle's path, so half the stroke width comes off each side to
    /// keep the ring inside the box. Size 300 with StrokeWidth 16 gives radius 142, centre 150 and
    /// a circumference of about 892.2.
    /// </summary>
    private double Radius => (Size - StrokeWidth) / 2;
    private double Center => Size / 2.0;
    private double CircleLength => 2 * Math.PI * Radius;

    /// <summary>
    /// Invariant culture keeps the decimal separator a dot in the inline style, whatever the
    /// kiosk's culture is.
    /// </summary>
    private string CircleLengthStr => CircleLength.ToString(CultureInfo.InvariantCulture);
    private string StrokeOffsetStr => StrokeOffset.ToString(CultureInfo.InvariantCulture);
    
    private string SizePx => $"{Size}px";
    private string GifSizePx => $"{Size - GifOffset}px";
    private string SvgViewBox => $"0 0 {Size} {Size}";
    
    /// <summary>
    /// Seconds still shown. It starts at DurationSeconds and only RunTimerAsync lowers it, never
    /// below zero.
    /// </summary>
    private int RemainingSeconds;
    /// <summary>
    /// Length of the ring hidden by the dash offset: 0 draws the full ring, and CircleLength draws
    /// none of it.
    /// </summary>
    private double StrokeOffset;

    private TimeSpan TimespanValue => TimeSpan.FromSeconds(RemainingSeconds);
    
    private PeriodicTimer _timer;
    private CancellationTokenSource _cts;

    protected override bool NeedSyncContext { get; }
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer column holding the dial block, then the time row, then the message.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "stack-panel-vertical");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "push-circle-container");
        builder.AddAttribute(5, "style", $"width:{SizePx};height:{SizePx}; overflow: visible;");
        builder.AddAttribute(6, ScopeAttribute);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "countdown-timer");
        builder.AddAttribute(9, "style", $"width:{SizePx};height:{SizePx};");
        builder.AddAttribute(10, ScopeAttribute);

        // First svg: the background disc filled with FillColor.
        builder.OpenElement(11, "svg");
        builder.AddAttribute(12, "class", "countdown-circle");
        builder.AddAttribute(13, "width", SizePx);
        builder.AddAttribute(14, "height", SizePx);
        builder.AddAttribute(15, "viewBox", SvgViewBox);
        builder.AddAttribute(16, "preserveAspectRatio", "xMidYMid meet");
        builder.AddAttribute(17, "style", "overflow: visible;");
        builder.AddAttribute(18, ScopeAttribute);
        builder.AddContent(19, Defs);
        builder.OpenElement(20, "circle");
        builder.AddAttribute(21, "class", "countdown-path-elapsed");
        builder.AddAttribute(22, "r", Radius);
        builder.AddAttribute(23, "cx", Center);
        builder.AddAttribute(24, "cy", Center);
        builder.AddAttribute(25, "stroke-width", StrokeWidth);
        builder.AddAttribute(26, "fill", FillColor);
        builder.AddAttribute(27, ScopeAttribute);
        builder.CloseElement();
        builder.CloseElement();

        // Centred image placed between the two svg layers; it switches from GifUrl to the still
        // GifStopFrameUrl once TimeIsEnd is set.
        builder.OpenElement(28, "img");
        builder.AddAttribute(29, "src", CssHelper.IfTrue(TimeIsEnd, GifStopFrameUrl, GifUrl));
        builder.AddAttribute(30, "draggable", "false");
        builder.AddAttribute(31, "style", $"position: absolute; top: 50%; left: 50%; transform: translate(-50%, -50%); width: {GifSizePx}; height: {GifSizePx};");
        builder.AddAttribute(32, ScopeAttribute);
        builder.CloseElement();

        // Second svg: an unfilled track circle with the remaining arc drawn over it.
        builder.OpenElement(33, "svg");
        builder.AddAttribute(34, "class", "countdown-circle");
        builder.AddAttribute(35, "width", SizePx);
        builder.AddAttribute(36, "height", SizePx);
        builder.AddAttribute(37, "viewBox", SvgViewBox);
        builder.AddAttribute(38, "preserveAspectRatio", "xMidYMid meet");
        builder.AddAttribute(39, "style", "overflow: visible;");
        builder.AddAttribute(40, ScopeAttribute);
        builder.AddContent(41, Defs);
        builder.OpenElement(42, "circle");
        builder.AddAttribute(43, "class", "countdown-path-elapsed");
        builder.AddAttribute(44, "r", Radius);
        builder.AddAttribute(45, "cx", Center);
        builder.AddAttribute(46, "cy", Center);
        builder.AddAttribute(47, "stroke-width", StrokeWidth);
        builder.AddAttribute(48, "fill", "none");
        builder.AddAttribute(49, ScopeAttribute);
        builder.CloseElement();
        builder.OpenElement(50, "circle");
        builder.AddAttribute(51, "class", CssHelper.Combine("countdown-path-remaining", new[] { CssHelper.IfTrue(TimeIsEnding, "countdown-path-remaining-end", null) }));
        builder.AddAttribute(52, "r", Radius);
        builder.AddAttribute(53, "cx", Center);
        builder.AddAttribute(54, "cy", Center);
        builder.AddAttribute(55, "stroke-width", StrokeWidth);
        // A dash as long as the circumference, shifted by StrokeOffset, leaves only the remaining
        // share of the ring visible.
        builder.AddAttribute(56, "style", $"stroke-dasharray:{CircleLengthStr}; stroke-dashoffset:{StrokeOffsetStr}; /* filter:url(#{FilterId}); */");
        builder.AddAttribute(57, ScopeAttribute);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", CssHelper.Combine("stack-panel-horizontal timer-control-layout", new[] { CssClass }));
        builder.AddAttribute(60, ScopeAttribute);
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "timer-text");
        builder.AddAttribute(63, ScopeAttribute);
        builder.OpenElement(64, "span");
        builder.AddAttribute(65, ScopeAttribute);
        // The format shows only the minutes and seconds parts: 120 seconds reads 02:00, and any
        // hours are not shown.
        builder.AddContent(66, TimespanValue.ToString(@"mm\:ss"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", CssHelper.Combine("time-icon", new[] { CssHelper.IfTrue(TimeIsEnding, "time-small-red-image", "time-small-green-image") }));
        builder.AddAttribute(69, ScopeAttribute);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", CssHelper.Combine("timer-desc", new[] { CssHelper.IfTrue(TimeIsEnd, "timer-desc-end", null) }));
        builder.AddAttribute(72, ScopeAttribute);
        // Each branch has its own sequence number, so the renderer can tell which message was
        // shown before.
        if (TimeIsEnd)
        {
            builder.AddContent(73, TimerEndMessage);
        }
        else
        {
            builder.AddContent(74, TimerMessage);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The ring starts full because UpdateStroke runs with RemainingSeconds equal to
        // DurationSeconds, which gives offset 0. TimeIsEnding is not computed here, only on ticks.
        RemainingSeconds = DurationSeconds;
        UpdateStroke();
        _cts = new CancellationTokenSource();
        _timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        // Started without awaiting so initialisation finishes at once; RunTimerAsync catches and
        // logs its own exceptions.
        _ = RunTimerAsync(_cts.Token);
    }

    private async Task RunTimerAsync(CancellationToken token)
    {
        try
        {
            // Once the token is cancelled or the timer disposed, this returns false or throws, and
            // either way the loop ends.
            while (await _timer.WaitForNextTickAsync(token))
            {
                // The count reaches zero and shows 00:00 for one tick; the next tick takes the
                // else branch. With 120 seconds, the timeout is therefore raised on the 121st
                // tick.
                if (RemainingSeconds > 0)
                {
                    // State changes and StateHasChanged go through InvokeAsync because the timer's
                    // continuation need not run on the renderer's dispatcher.
                    await InvokeAsync(async () =>
                    {
                        RemainingSeconds--;
                        await UpdateTimeIsEnding();
                        UpdateStroke();
                        StateHasChanged();
                    });
                }
                else
                {
                    await InvokeAsync(async () =>
                    {
                        // The parent is told through TimeIsEndChanged before OnTimeout fires, and
                        // then this component re-renders in its end state.
                        TimeIsEnd = true;
                        await TimeIsEndChanged.InvokeAsync(TimeIsEnd);
                        await OnTimeout.InvokeAsync();
                        StateHasChanged();
                    });
                    // No more ticks are awaited after the timeout.
                    break;
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Any other failure, including one thrown by a parent callback, is logged and ends the
            // countdown without raising the timeout.
            Logger.LogError(ex, "CircleTimer exception: " + ex.Message);
        }
    }
    
    private void UpdateStroke()
    {
        // Hidden length equals the elapsed share of the circumference. On a 300/16 dial with
        // DurationSeconds 120 and 90 seconds left, the offset is 892.2 × (1 − 0.75) ≈ 223.05.
        StrokeOffset = CircleLength * (1.0 - ((double)RemainingSeconds / DurationSeconds));
    }
    
    private async Task UpdateTimeIsEnding()
    {
        // Becomes true on the tick that brings the count to 10 and stays true after that. It is
        // reported to the parent on every tick, not only when it changes.
        TimeIsEnding = (RemainingSeconds <= 10);
        await TimeIsEndingChanged.InvokeAsync(TimeIsEnding);
    }
    
    public override void Dispose()
    {
        // Cancelling first makes a pending WaitForNextTickAsync end with
        // OperationCanceledException, which the loop ignores. The token source is disposed last.
        _cts?.Cancel();
        _timer?.Dispose();
        _cts?.Dispose();
        base.Dispose();
    }
}
