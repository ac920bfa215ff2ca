/*
 * Code-behind for the page that takes the 27 digits of an account code, with the "UA" prefix left
 * off. On first render it refills the input from any stored IBAN. Next prepends "UA", checks the
 * account and stores it under NEW_IBAN or IBAN, then starts payment-detail validation. Back
 * depends on the same change-process flag.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Utilities;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers;


[Layout(typeof(ServicePageLayout))]
public partial class IbanEnter : PageBase
{
    [Inject]
    public IInputMediator InputMediator { get; set; }

    protected RegexInput? Input { get; set; }

    public bool InputComplete { get; set; }

    protected override string InputName => "IBAN";

    protected override bool IsNextButtonDisabled => !InputComplete;

    

    /// <summary>
    /// True whenever the payment data holds a non-null IS_CHANGE_IBAN_PROCESS value.
    /// </summary>
    protected bool IsChangeIbanProcess
    {
        get
        {
            return ClienveldeNix.HasNotNullVariable(ValidationDataKey.IbanTransfers.IsChangeIbanProcess);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            string? previouslyEnteredIbanCode = ClienveldeNix.GetValueFor<string>(ValidationDataKey.Iban);

            // Any two leading characters are dropped, whatever they are. For example, a
            // 29-character "UA" + 27-digit value leaves 27 digits.
            if(previouslyEnteredIbanCode?.Length > 2)
            {
                previouslyEnteredIbanCode = previouslyEnteredIbanCode.Substring(2);                

                // Only a remainder made entirely of digits is restored; any other remainder leaves
                // the input empty.
                var isDigits = previouslyEnteredIbanCode.All(char.IsDigit);

                if (isDigits)
                {
                    await Input!.SetContent(previouslyEnteredIbanCode);
                }
            }

        }

        await base.OnAfterRenderAsync(firstRender);
    }

    private async Task OnNext()
    {
        var enteredIban = Input.Text;

        if (!string.IsNullOrEmpty(enteredIban))
        {
            // This matches the markup's ^\d{27}$ mask. Shorter input makes Next do nothing.
            if (enteredIban.Length == 27)
            {
                UIManager.ShowValidationWindow();

                enteredIban = "UA" + enteredIban;

                if (!AccountsValidator.ValidateBankAccount(enteredIban))
                {
                    // If the check fails, nothing is stored and validation does not start.
                    UIManager.ShowInfoMessageBox(2411, 10);
                    return;
                }

                var inputName = IsChangeIbanProcess ? ValidationDataKey.IbanTransfers.NewIban : ValidationDataKey.Iban;

                ClienveldeNix.UpdateUserInput(inputName, enteredIban);
                ClienveldeNix.Remove(ValidationDataKey.IbanTransfers.NeedShowIbanEnterPage);

                // This runs after the account is stored, so validation sees the new value.
                RequisitesValidator.BeginValidate();
            }
        }
    }

    /// <summary>
    /// BackButton calls this in the markup. In the change process it goes to the default page
    /// instead of going back.
    /// </summary>
    private async Task OnBackAsync()
    {
        if (IsChangeIbanProcess)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.NavigateBack();
        }
    }
}
