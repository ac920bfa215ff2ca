/*
 * Decides when Next is allowed and, when Next is pressed, writes the entered data into the payment
 * fields CardPan, ServiceName and IsHidden.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Iban;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Domain;
using Galdelin.Kiosk.App.BlazorApp.Services;
using Galdelin.Kiosk.Data.Enums.Local;
using Galdelin.Kiosk.Modules.RemoteSettings.AdvertisingSettings.Models;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard.CombinedCreditCardImpl;

public partial class CreditCardVM
{
    /// <summary>
    /// For example, with no complete IBAN but phone transfer available and a complete phone, this
    /// gives !false &amp;&amp; !true = false, so Next is enabled. Card mode needs only
    /// InputComplete.
    /// </summary>
    protected override bool IsNextButtonDisabled =>
        IsIbanMode
            ? !IsIbanComplete && !(HasPhoneTransfer && IsPhoneComplete)
            : !InputComplete;

    private void SaveEnteredData()
    {
        if (IsIbanMode)
        {
            CardPan = null;

            // A 27-digit IBAN is checked before the phone, so it wins when both are filled. If
            // neither matches, ServiceName keeps its previous value.
            if (IbanInput is not null && IbanInput.DigitCount is 27)
            {
                // AccNumber is added only when phone transfer is unavailable.
                ServiceName = $"ОПЛАТА {Fio} {(HasPhoneTransfer ? string.Empty : $"{AccNumber}")}".Cut(140);
            }
            else if (PhoneInput is not null && PhoneInput.DigitCount is 12)
            {
                ServiceName = $"ОПЛАТА {Fio} {PhoneInput.Phone}".Cut(140);
            }

            // IsHidden follows HasPhoneTransfer whichever input was used.
            IsHidden = HasPhoneTransfer;
        }
        else
        {
            CardPan = Pan;
            ServiceName = $"ОПЛАТА {Fio} ".Cut(140);
        }
    }
}
