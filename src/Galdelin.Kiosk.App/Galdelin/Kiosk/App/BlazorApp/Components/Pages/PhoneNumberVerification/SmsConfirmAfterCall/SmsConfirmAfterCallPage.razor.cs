/*
 * Code-entry page that, once loaded, clears a payment flag and starts its countdown, then hands
 * over to the inherited load logic; code input, keyboard, back and next handling are inherited.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Timers.PageTimers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Microsoft.AspNetCore.Components;


namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.SmsConfirmAfterCall;

public partial class SmsConfirmAfterCallPage : ClientIdentificationCodeEnterPage
{
    
    protected override Task OnLoadedAsync()
    {
        // The key is removed on every load of this page, so later steps see this payment without
        // the SMS-confirmation flag.
        ClienveldeNix.Remove("use_sms_for_payment_confirm");
        // Timer is the PageTimer bound by @ref in the markup; it counts down CurrentTimeout and
        // calls OnTimePassed.
        Timer.Start();
        return base.OnLoadedAsync();
    }
}
