/*
 * Carries no data; each instance only marks a new-client click.
 */
namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere.Data;
public class NewClientArgs
{
}
