/*
 * Code-behind for the page where the customer types a phone number and accepts the terms. The
 * number is then validated and looked up, and the SendTransfer page opens.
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

public partial class PhoneLink : InputPage
{
    protected override string InputName => "Phone";

    protected PhoneInput PhoneInput { get; set; }

    protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

    public async Task OnNext()
    {
        // Validation runs first, and its EnteredPhone feeds the lookup. ApplyAsync on the lookup
        // result gets the navigation step, which takes no data from that result.
        await (await Api.GetPhoneLinkByPhoneTelNumberAsync((await InputMediator.ValidatePhoneInputAsync(PhoneInput)).EnteredPhone))
        .ApplyAsync(async () => await Router.GoTo(Pages.PhonePage.SendTransfer));
    }
}
