/*
 * Offers an SMS code when no call arrives. Confirming calls the model's OnOk and starts the
 * generate_otp_code_ft validation. Closing runs OnClose and then closes the dialog.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Validation;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.NoCallIsReceived
{
    public partial class NoCallIsReceivedPopup : PopupBase<NoCallIsReceivedModel>
    {
        [Inject]
        public IRequisitesValidator RequisitesValidator { get; set; }

        private void Ok()
        {
            // Not awaited, so validation starts without waiting for the OnOk handler to finish.
            Model.OnOk.InvokeAsync();

            RequisitesValidator.BeginValidate(new ValidationParam("generate_otp_code_ft"));
        }
        private async Task Close()
        {
            // An error from the OnClose handler is logged and swallowed, so the dialog still
            // closes.
            try { await Model.OnClose.InvokeAsync(); } catch (Exception e) { Logger.Error(e); }
            UIManager.CloseDialogWindow(true);
        }
    }
}
