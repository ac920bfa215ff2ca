/*
 * A popup model with no members of its own; everything comes from BasePopupModel.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.MessageBoxes.TelegramTO
{
    using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

    public class TelegramTOModel : BasePopupModel
    {
    }
}
