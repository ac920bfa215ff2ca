/*
 * Shows a payment's details as a header, a list of rows and, when the provider asks for it, a
 * button that opens the full list. On initialization it awaits Update. Update asks
 * IPaymentDetailsProvider for the top details of ClienveldeNix and stores the returned flag and
 * list in UseMoreDetailsBtn and Details, the only two properties the render reads. A click on the
 * button goes to OnMoreDetailsClick, which logs and hands ClienveldeNix to the UI manager to show
 * the requisites box.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CardPSLogo;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetails;

public class PaymentDetailsDisplayer : BaseComponent
{
    [Inject]
    public IPaymentDetailsProvider PaymentDetailsProvider { get; set; }

    [Inject]
    public IAppUIManager UIManager { get; set; }

    [Parameter]
    public IClienveldeNix ClienveldeNix { get; set; }

    /// <summary>
    /// Set only by Update from the provider's answer; when false the header row holds just the
    /// title.
    /// </summary>
    protected bool UseMoreDetailsBtn { get; set; }
    /// <summary>
    /// Filled by Update; the render walks it in order and uses each item's IsMessage and IsLast
    /// flags rather than its position.
    /// </summary>
    protected IList<Providers.Interfaces.Data.DetailsData> Details { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await Update();
    }

    /// <summary>
    /// Public and virtual so a parent can refresh the rows for the same ClienveldeNix. It sets both
    /// properties but does not call StateHasChanged itself, so a caller outside the lifecycle has
    /// to request the re-render.
    /// </summary>
    public virtual async Task Update()
    {
        // Both parts come from one call, so the button flag and the row list describe the same
        // fetch.
        var (useMoreDetailsBtn, details) = await PaymentDetailsProvider.GetTopDetailsDataAsync(ClienveldeNix);

        UseMoreDetailsBtn = useMoreDetailsBtn;

        Details = details;
    }

    /// <summary>
    /// Returns a completed task because the work is synchronous, which fits
    /// EventCallback.Factory.Create used for the button.
    /// </summary>
    public Task OnMoreDetailsClick()
    {
        Logger.LogInformation("Відображення розшиорених параметрів платежу.");

        UIManager.ShowRequisitesBox(ClienveldeNix);

        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", CssHelper.Combine("detail-container width-660", CssClass));
        __builder.AddAttribute(2, "b-lquy2xk7ey");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "header-row");
        __builder.AddAttribute(5, "b-lquy2xk7ey");

        __builder.OpenComponent<Translate>(6);
        __builder.AddComponentParameter(7, "Uid", 2360);
        __builder.AddComponentParameter(8, "DefaultValue", "Реквізити платежу:");
        __builder.CloseComponent();

        if (UseMoreDetailsBtn)
        {
            __builder.OpenComponent<MainButton>(9);
            __builder.AddComponentParameter(10, "CssClass", "detail-btn btn-right-image btn-more-payment-details");
            // The callback is bound to this component, so Blazor re-renders it after the click is
            // handled.
            __builder.AddComponentParameter(11, "OnClickAction", EventCallback.Factory.Create(this, OnMoreDetailsClick));
            __builder.AddAttribute(12, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<Translate>(13);
                childBuilder.AddComponentParameter(14, "Uid", 2361);
                childBuilder.AddComponentParameter(15, "DefaultValue", "Деталі");
                childBuilder.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        __builder.CloseElement();

        __builder.AddMarkupContent(16, "\n    <div class=\"separator-line-secondary-3\" b-lquy2xk7ey></div>\n    ");

        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "detail-row-container");
        __builder.AddAttribute(19, "b-lquy2xk7ey");

        // Sequence numbers inside the loop repeat for every item; the diff allows this because
        // they mark places in the code, not items.
        foreach (var detail in Details ?? Array.Empty<Providers.Interfaces.Data.DetailsData>())
        {
            // Message rows show only the value, with no key column and no card logo.
            if (detail.IsMessage)
            {
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "detail-row");
                __builder.AddAttribute(22, "b-lquy2xk7ey");
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "value-column");
                __builder.AddAttribute(25, "b-lquy2xk7ey");
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "value-text truncate-2-lines");
                __builder.AddAttribute(28, "b-lquy2xk7ey");
                __builder.AddContent(29, detail.Value);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                // Ordinary rows show the name on the left and the value on the right, followed by
                // CardPSLogoDisplayer, which receives the whole detail item.
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "detail-row");
                __builder.AddAttribute(32, "b-lquy2xk7ey");
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "key-column truncate-2-lines");
                __builder.AddAttribute(35, "b-lquy2xk7ey");
                __builder.AddContent(36, detail.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(37, "\n                    ");
                __builder.OpenElement(38, "div");
                __builder.AddAttribute(39, "class", "value-column");
                __builder.AddAttribute(40, "b-lquy2xk7ey");
                __builder.OpenElement(41, "span");
                __builder.AddAttribute(42, "class", "value-text truncate-2-lines");
                __builder.AddAttribute(43, "b-lquy2xk7ey");
                __builder.AddContent(44, detail.Value);
                __builder.CloseElement();
                __builder.AddMarkupContent(45, "\n                        ");
                __builder.OpenComponent<CardPSLogoDisplayer>(46);
                __builder.AddComponentParameter(47, "Detail", detail);
                __builder.AddComponentParameter(48, "CssClass", "card-ps-icon");
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Every item except the one flagged IsLast is followed by a separator. For example,
            // three rows where only the third is IsLast give two separators.
            if (!detail.IsLast)
                __builder.AddMarkupContent(49, "<div class=\"detail-row-separator\" b-lquy2xk7ey></div>");
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }
}
