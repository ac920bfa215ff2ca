/*
 * Holds one async callback for each confirmation method, one for no selection, and two flags, all
 * settable only when the object is created.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.ChooseConfirmMethod
{
    public class ChooseConfirmMethodModel : BasePopupModel
    {
        public Func<Task> CallMeAction { get; init; }
        public Func<Task> CallYourselfAction { get; init; }
        public Func<Task> SendCodeInTelegramAction { get; init; }
        /// <summary>
        /// default! only quiets nullable warnings; if unset, the value is still null.
        /// </summary>
        public Func<Task> NotSelectAction { get; init; } = default!;
        public bool IsFirstSelect { get; init; }
        public bool UseCallButton { get; init; }
    }
}
