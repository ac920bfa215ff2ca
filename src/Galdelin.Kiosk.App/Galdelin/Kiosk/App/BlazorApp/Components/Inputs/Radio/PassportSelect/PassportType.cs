/*
 * Two document kinds with explicit, stable values 0 and 1.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.PassportSelect
{
    public enum PassportType
    {
        Passport = 0,
        IDCard = 1
    }
}
