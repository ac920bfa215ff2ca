/*
 * Code-behind for the page that takes a phone number bound to receiver_phone. It validates the
 * number, looks up the phone link and opens NLP_ViewDetails with the found record's debitor_iban.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.IbanTransfers;

public partial class SendTransfer : InputPage
{
    protected override string InputName => "Phone";

    protected PhoneInput PhoneInput { get; set; }

    /// <summary>
    /// Next stays disabled until the agreement is ticked and the phone input reports complete.
    /// </summary>
    protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

    public async Task OnNext()
    {

        // Unlike PhoneLink, the callback uses the lookup result, passing its debitor_iban as the
        // only route argument.
        await (await Api.GetPhoneLinkByPhoneTelNumberAsync((await InputMediator.ValidatePhoneInputAsync(PhoneInput)).EnteredPhone))
        .ApplyAsync(async r => await Router.GoTo(Pages.PhonePage.NLP_ViewDetails,new object?[] { r.debitor_iban }));
    }
}
