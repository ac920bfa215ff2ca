/*
 * Popup model with no members of its own; all behaviour comes from BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Middleware.EnterFullName.EnterFullNamePopup;

public class EnterFullNameModel : BasePopupModel
{
}
