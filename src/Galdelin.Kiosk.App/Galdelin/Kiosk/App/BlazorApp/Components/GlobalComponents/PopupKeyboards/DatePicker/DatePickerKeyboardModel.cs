/*
 * Gives the date picker popup its own model type; adds no members.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.DatePicker;

public class DatePickerKeyboardModel : BaseKeyboardModel
{
}
