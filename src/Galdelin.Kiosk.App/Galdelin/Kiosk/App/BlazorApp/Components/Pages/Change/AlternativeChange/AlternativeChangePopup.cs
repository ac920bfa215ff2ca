/*
 * Lists additional services twelve per page and turns the customer's pick into a payment that
 * receives leftover change. Loaded services are mapped to ClientService and wrapped in
 * PagingItems, whose Items, CanPrevious, CanNext and commands drive the grid and arrow buttons in
 * the markup. A pick creates a payment and then either reuses a phone number from the current
 * payment or opens phone entry.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Processing.ClientServices;

using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.AlternativeChange;

public partial class AlternativeChangePopup : BaseSelectionPopup<AlternativeChangeModel>
{
    protected const int ItemsOnPage = 12;
    protected PagingItems<IClientService> PagingServices { get; set; } = null!;

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    protected override void OverrideComponentParams()
    {
        ComponentParams.UseTextHeader = true;
        ComponentParams.UseSingleLineHeader = true;
        ComponentParams.OnNeedChanges();

        base.OverrideComponentParams();
    }

    protected override async Task OnInitializedAsync()
    {
        // A null result becomes an empty list, so mapping and paging never get null.
        var services = await ServiceDictionary.AdditionalServicesAsync() ?? [];

        PagingServices = new PagingItems<IClientService>(
            Mapper.Map<List<ClientService>>(services),
            itemsOnPage: ItemsOnPage,
            this);

        await base.OnInitializedAsync();
    }

    private async Task OnSelectServiceAsync(IClientService service)
    {
        var payment = await CreatePayment(service.Id);

        IClienveldeNix currenveldeNix = ClienveldeNixsContext.CurrentItem;
        // Three keys are tried in order and the first non-null value wins, so tel_number beats
        // fin_tel_number, which beats payer_phone_number.
        string? telephone =
            currenveldeNix.Variables.GetValueFor<string>("tel_number")
            ?? currenveldeNix.Variables.GetValueFor<string>("fin_tel_number")
            ?? currenveldeNix.Variables.GetValueFor<string>("payer_phone_number");

        if (!string.IsNullOrEmpty(telephone))
        {
            payment.UpdateUserInput("tel_number", telephone);
            // Display data is replaced only when empty or just repeating the service name, so
            // other display text is kept.
            if (string.IsNullOrEmpty(payment.DisplayData) || payment.DisplayData == payment.Service.Name)
            {
                payment.DisplayData = telephone;
            }

            // With a known number the payment is added at once; without one, the popup collects
            // the number first.
            await ClienveldeNixsContext.AddChangeServiceAsync(payment, true);
        }
        else
        {
            UIManager.ShowPhoneEnterForChangeServicePopup(payment, 45);
        }
    }

    private Task OnBack()
    {
        UIManager.ShowChangeServiceSelection(30);

        return Task.CompletedTask;
    }
}
