/*
 * Counts down whole seconds from Timeout for derived timer displays. It raises OnHalfTimePassed
 * once when half the time is gone and OnTimePassed when zero is reached. Start creates a fresh
 * CancellationTokenSource and a one-second PeriodicTimer and runs the tick loop in the background;
 * Stop, Pause and Dispose cancel it. After each tick, the remaining time is pushed through
 * CurrentTimeSpanValueChanged for two-way binding and the display re-renders. Value is the one
 * counter shared by the loop and every display.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.Base
{
    public class BaseTimer : BaseComponent
    {
        [Parameter] public int Timeout { get; set; } = 120;
        [Parameter] public bool AutoStart { get; set; } = false;

        [Parameter] public EventCallback OnClickAction { get; set; }
        [Parameter] public EventCallback OnHalfTimePassed { get; set; }
        [Parameter] public EventCallback OnTimePassed { get; set; }

        public int Value { get; private set; }

        [Parameter] public string ContainerCssClass { get; set; }

        public TimeSpan TimespanValue => TimeSpan.FromSeconds(Value);

        /// <summary>
        /// This is also true at zero, so the ending state stays on after expiry.
        /// </summary>
        public bool TimeIsEnding => Value <= 10;

        [Parameter] public TimeSpan CurrentTimeSpanValue { get; set; }
        [Parameter] public EventCallback<TimeSpan> CurrentTimeSpanValueChanged { get; set; }

        private PeriodicTimer _timer;
        private CancellationTokenSource _cts;
        private bool _halfTimeTriggered;

        protected override void OnInitialized()
        {
            // Shows the full time before any start, whether or not AutoStart is set.
            this.Value = Timeout;

            base.OnInitialized();
        }

        protected override async Task OnInitializedAsync()
        {
            await SetCurrentTimespanValue(TimespanValue);
            await base.OnInitializedAsync();
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && AutoStart)
            {
                Start();
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        public void Start(int? timeout = null)
        {
            // Stopping first means a repeated Start never leaves two loops ticking the same Value.
            Stop();
            // A timeout given here also overwrites the Timeout parameter, which the half-time
            // check reads.
            int originalResult = timeout ?? this.Timeout;

            var localValue = originalResult;
            this.Timeout = originalResult;
            this.Value = localValue;

            _halfTimeTriggered = false;

            _cts = new CancellationTokenSource();
            _timer = new PeriodicTimer(TimeSpan.FromSeconds(1));

            // This call is not awaited. The loop catches and logs its own exceptions, so nothing
            // escapes to the caller.
            _ = RunTimerAsync(_cts.Token);
        }

        private async Task RunTimerAsync(CancellationToken token)
        {
            try
            {
                // The local copy ties this loop to the timer it was started with, even after a
                // later Start replaces the field.
                var timer = _timer;
                if (timer == null)
                {
                    return;
                }

                await InvokeOnUiAsync(StateHasChanged);

                while (await timer.WaitForNextTickAsync(token))
                {
                    Value--;

                    // This uses integer division. With Timeout 120, the event fires on the tick
                    // that brings Value to 60. With Timeout 5, it fires at 2, after three ticks.
                    if (!_halfTimeTriggered && Value <= Timeout / 2)
                    {
                        _halfTimeTriggered = true;
                        if (OnHalfTimePassed.HasDelegate)
                        {
                            await InvokeAsync(() => OnHalfTimePassed.InvokeAsync());
                        }
                    }

                    if (Value <= 0)
                    {
                        // After Stop, the loop still pushes the final zero and re-renders. The
                        // next wait then ends the loop, either with a caught cancellation or
                        // because the disposed timer returns false.
                        Stop();
                        if (OnTimePassed.HasDelegate)
                        {
                            await InvokeAsync(() => OnTimePassed.InvokeAsync());
                        }
                    }

                    await InvokeOnUiAsync(() => this.SetCurrentTimespanValue(this.TimespanValue));
                    await InvokeOnUiAsync(StateHasChanged);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.LogError(ex, "BaseTimer exception: " + ex.Message);
            }
        }

        public void Pause()
        {
            _cts?.CancelAsync()?.Wait();
        }

        public void Resume()
        {
            if (_cts == null || _cts.IsCancellationRequested)
            {
                if (Value > 0)
                {
                    // Resuming starts a new timer from the remaining seconds rather than from the
                    // original Timeout.
                    var timeout = Timeout;
                    var halfTimeTriggered = _halfTimeTriggered;
                    Start(Value);
                    Timeout = timeout;
                    _halfTimeTriggered = halfTimeTriggered;
                }
            }
        }

        public void Stop()
        {
            _cts?.CancelAsync()?.Wait();

            _timer?.Dispose();

            _cts?.Dispose();
            _cts = null;
            _timer = null;
        }

        public override void Dispose()
        {
            Stop();
            base.Dispose();
        }

        private async Task SetCurrentTimespanValue(TimeSpan value)
        {
            CurrentTimeSpanValue = value;
            await this.CurrentTimeSpanValueChanged.SafeInvokeAsync(CurrentTimeSpanValue);
        }
    }
}
