/*
 * Raises the idle-customer prompt events: show, hide and new client. Each async method replaces
 * null args with a fresh default and hands them to InvokeAsyncSerially on the event.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere.Data;
using Galdelin.Kiosk.CommonExtentions.Events;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere;

public class AreYouHereService
{
    public event Func<StartTimerWindowArgs, Task> OnShow;
    public event Func<StopTimerWindowArgs, Task> OnHide;
    public event Func<NewClientArgs, Task> OnNewClient;

    public Task ShowAsync(StartTimerWindowArgs args = null)
        => OnShow.InvokeAsyncSerially(args ?? new StartTimerWindowArgs());

    /// <summary>
    /// Discards the task, so the method returns before the handlers finish and their exceptions do
    /// not reach the caller.
    /// </summary>
    public void Show(StartTimerWindowArgs args = null)
        => ShowAsync(args);

    public Task HideAsync(StopTimerWindowArgs args = null)
        => OnHide.InvokeAsyncSerially(args ?? new StopTimerWindowArgs());

    public void Hide(StopTimerWindowArgs args = null)
        => HideAsync(args);

    public Task NewClientClickAsync(NewClientArgs args = null)
        => OnNewClient.InvokeAsyncSerially(args ?? new NewClientArgs());

    public void NewClientClick(NewClientArgs args = null)
        => NewClientClickAsync(args);
}
