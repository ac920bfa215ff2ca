/*
 * Plain numeric keypad model that adds nothing to the shared base keyboard settings.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Number
{
    public class NumberKeyboardModel : BaseKeyboardModel
    {
    }
}
