/*
 * Carries a Timeout for hiding, 30 unless a caller sets it.
 */
namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere.Data;
public class StopTimerWindowArgs
{
    public int Timeout { get; set; } = 30;
}
