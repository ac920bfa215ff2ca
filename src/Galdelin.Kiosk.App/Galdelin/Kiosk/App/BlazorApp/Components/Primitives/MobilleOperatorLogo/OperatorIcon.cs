/*
 * Mobile operator icon choices, with None at 0 as the default.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.MobilleOperatorLogo
{
    public enum OperatorIcon
    {
        None = 0,
        Kyivstar = 1,
        Lifecell = 2,
        Vodafone = 3
    }
}
