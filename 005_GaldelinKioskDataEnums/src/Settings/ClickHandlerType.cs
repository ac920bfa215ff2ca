/*
 * Chooses which input event triggers a click. OnClick is 0 and the default.
 */
namespace Galdelin.Kiosk.Data.Enums.Settings;

public enum ClickHandlerType
{
    OnClick = 0,
    OnMouseDown = 1
}
