/*
 * Chooses which input event triggers a click. OnClick is 0 and the default.
 */
namespace Galdelin.Kiosk.Data.Enums.Settings;

public enum ClickHandlerType
{
    OnClick = 0,
    OnMouseDown = 1,
    // Named by UISettings and the keyboard buttons: a press on click, on mouse down, or on the
    // pointer's preview event.
    Click = 2,
    MouseDown = 3,
    Preview = 4
}
