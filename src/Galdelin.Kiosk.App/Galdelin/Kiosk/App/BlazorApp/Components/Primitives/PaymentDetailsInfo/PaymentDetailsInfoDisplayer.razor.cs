/*
 * Shows the current payment's details as a header with an optional more-details button, followed
 * by name and value rows. Update asks PaymentDetailsProvider for the rows and for whether the
 * button is needed, then stores both in the inherited Details and UseMoreDetailsBtn.
 * BuildRenderTree reads only those two members, so the rows reflect a new payment only after
 * Update has run.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CardPSLogo;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetails;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces.Data;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetailsInfo
{

    public class PaymentDetailsInfoDisplayer : PaymentDetailsDisplayer
    {
        public override async Task Update()
        {
            // With no payment the rows are cleared to an empty list, so rendering draws only the
            // header; UseMoreDetailsBtn is cleared so the button is hidden.
            if (ClienveldeNix is null)
            {
                UseMoreDetailsBtn = false;
                Details = new List<DetailsData>();
                return;
            }

            // One provider call returns both the button flag and the rows, and because it is given
            // CancellationToken.None the request cannot be cancelled from here.
            var (useMoreDetailsBtn, details) = await PaymentDetailsProvider.GetDetailsInfoDataAsync(ClienveldeNix, 7, CancellationToken.None);
            UseMoreDetailsBtn = useMoreDetailsBtn;
            Details = details;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssHelper.Combine("detail-container width-660", new[] { CssClass }));

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "header-row");
            builder.OpenComponent<Translate>(4);
            builder.AddComponentParameter(5, "Uid", 2360);
            builder.AddComponentParameter(6, "DefaultValue", "Реквізити платежу:");
            builder.CloseComponent();
            // The more-details button appears only when the provider asked for it, and a tap on it
            // runs the inherited OnMoreDetailsClick.
            if (UseMoreDetailsBtn)
            {
                builder.OpenComponent<MainButton>(7);
                builder.AddComponentParameter(8, "CssClass", "detail-btn btn-right-image btn-more-payment-details");
                builder.AddComponentParameter(9, "OnClickAction", EventCallback.Factory.Create(this, OnMoreDetailsClick));
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Translate>(11);
                    content.AddComponentParameter(12, "Uid", 2361);
                    content.AddComponentParameter(13, "DefaultValue", "Деталі");
                    content.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.AddMarkupContent(14, "<div class=\"separator-line-error\"></div>");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "detail-row-container");
            foreach (var detail in Details ?? Array.Empty<DetailsData>())
            {
                // Message rows get only a value column, with no name shown.
                if (detail.IsMessage)
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "detail-row");
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "value-column");
                    builder.AddContent(21, detail.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(22, "div");
                    // A detail whose Key is exactly _ps_ also gets the error-2-color-row class;
                    // every other row uses the plain detail-row style.
                    builder.AddAttribute(23, "class",
                        CssHelper.Combine("detail-row", new[] { CssHelper.IfTrue(detail.Key == "_ps_", "error-2-color-row", null) }));
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "key-column");
                    builder.AddContent(26, detail.Name);
                    builder.CloseElement();
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "value-column");
                    builder.AddContent(29, detail.Value);
                    // Every name and value row also gets a CardPSLogoDisplayer, which receives the
                    // whole detail and sits after the value text inside the value column.
                    builder.OpenComponent<CardPSLogoDisplayer>(30);
                    builder.AddComponentParameter(31, "Detail", detail);
                    builder.AddComponentParameter(32, "CssClass", "card-ps-icon");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // A separator follows every row except one flagged IsLast, so three rows with only
                // the third flagged get two separators.
                if (!detail.IsLast)
                {
                    builder.AddMarkupContent(33, "<div class=\"detail-row-separator\"></div>");
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }

}
