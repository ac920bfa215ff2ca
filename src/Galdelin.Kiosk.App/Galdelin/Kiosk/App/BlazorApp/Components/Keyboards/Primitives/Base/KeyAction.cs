/*
 * Six actions that an on-screen keyboard key can carry out.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base
{
    public enum KeyAction
    {
        EnterValue,
        ClearLast,
        ClearAll,
        Shift,
        ChangeLanguage,
        ChangeAlternate
    }
}
