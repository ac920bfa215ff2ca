/*
 * Adds no members. The phone popup's markup reads only inherited ones, such as LogoImageUrl.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.PhoneNumber;

public class PhoneNumberKeyboardModel : BaseKeyboardModel
{
}
