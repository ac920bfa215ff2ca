/*
 * Counts taps on a button and runs ActivateCommand once ClickCount taps arrive with no gap longer
 * than ClickInterval seconds, optionally ignoring all taps for ActivationInterval minutes
 * afterwards. Each tap restarts a background reset task through a fresh CancellationTokenSource,
 * and a one-slot semaphore keeps taps from being counted concurrently. Dispose cancels the pending
 * reset and disposes the semaphore, and the class uses the Token and Logger of its base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Base;

/// <summary>
/// Represents a base component for a button that requires multiple clicks to activate,
/// supporting optional timeout between clicks and async activation logic.
/// </summary>
public class BaseActivatorButton : BaseButton
{
    /// <summary>
    /// Seconds allowed between taps, shared by every instance because it is static.
    /// </summary>
    protected static byte ClickInterval = 5;
    protected static byte DefaultClickCount = 3;

    private readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>
    /// With the defaults, taps at 0 s, 3 s and 6 s activate because each gap stays within 5 s,
    /// while taps at 0 s and 7 s leave the count at 1 because the reset fires at 5 s.
    /// </summary>
    public byte ClickCount { get; set; } = DefaultClickCount;

    public EventCallback ActivateCommand { get; set; }

    public byte? ActivationInterval { get; set; }

    private int _currentClickCount;
    private PeriodicTimer? _timeoutTimer;
    private CancellationTokenSource? _cts;
    private bool _isDisposed;
    private DateTime _lastActivation = DateTime.MinValue;

    /// <summary>
    /// Waits one ClickInterval and then zeroes the count; the linked token ends the wait early when
    /// the next tap cancels its source or when Token is cancelled.
    /// </summary>
    private async Task ResetClickCountAsync(CancellationToken token)
    {
        try
        {
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, Token);
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(ClickInterval));
            _timeoutTimer = timer;

            if (await timer.WaitForNextTickAsync(linkedCts.Token))
            {
                _currentClickCount = 0;
                // Marshals the redraw because the timer continuation is not guaranteed to run on
                // the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException)
        {
            // Ignore
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"BaseActivatorButton ResetClickCountAsync exception: {ex.Message}");
        }
        finally
        {
            _timeoutTimer = null;
        }
    }

    protected async Task HandleClick()
    {
        if (_isDisposed) return;

        // A tap that cannot take the slot within 2 seconds is dropped, for example while a slow
        // ActivateCommand still holds it.
        if (!await _semaphore.WaitAsync(TimeSpan.FromSeconds(2), Token)) return;
        try
        {
            if (ActivationInterval is { } activationInterval)
            {
                // During the lockout taps are not even counted; with ActivationInterval 10, every
                // tap within ten minutes of the last activation is ignored.
                if (_lastActivation.AddMinutes(activationInterval) > DateTime.Now)
                {
                    return;
                }
            }

            _currentClickCount++;

            // Cancelling the previous source aborts its reset task, so the ClickInterval window is
            // always measured from the latest tap.
            if (_cts != null)
            {
                try
                {
                    _cts.Cancel();
                }
                catch (ObjectDisposedException)
                { }
                finally
                {
                    _cts.Dispose();
                }
            }
            _cts = new CancellationTokenSource();
            // Not awaited; the task catches its own exceptions.
            _ = ResetClickCountAsync(_cts.Token);

            if (_currentClickCount >= ClickCount)
            {
                _lastActivation = DateTime.Now;
                _currentClickCount = 0;
                // Cancelling here stops the reset that was just started, and clearing _cts keeps
                // the next tap from cancelling a disposed source.
                try
                {
                    _cts.Cancel();
                }
                catch (ObjectDisposedException)
                { }
                finally
                {
                    _cts.Dispose();
                }
                _cts = null;
                await ActivateCommand.InvokeAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
        finally
        {
            try
            {
                // After Dispose the semaphore is already disposed, so releasing is skipped.
                if (!_isDisposed)
                    _semaphore.Release();
            }
            catch (ObjectDisposedException)
            { }
        }
    }

    /// <summary>
    /// Repeated calls return early through _isDisposed; the pending reset is cancelled before the
    /// semaphore is disposed.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        if (_cts != null)
        {
            try
            {
                _cts.Cancel();
            }
            catch (ObjectDisposedException)
            { }
            finally
            {
                _cts.Dispose();
            }
            _cts = null;
        }

        _semaphore.Dispose();

        base.Dispose();
    }
}
