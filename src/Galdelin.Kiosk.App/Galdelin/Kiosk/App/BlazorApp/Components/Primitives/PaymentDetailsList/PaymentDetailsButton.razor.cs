/*
 * Renders one payment as a tappable row inside a MainButton, with three parts: a number column, a
 * name column with an optional service icon and an account line, and a price column with the sum,
 * an optional amount warning and the commission. The parent supplies the payment, its display
 * number, its paid flag and the click callback, which this button passes on to MainButton. The
 * active CSS class marks paid rows.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Converters;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentDetailsList
{
    public class PaymentDetailsButton : BaseButton
    {
        [Parameter]
        public IClienveldeNix ClienveldeNix { get; set; }
        [Parameter]
        public int Number { get; set; }
        /// <summary>
        /// Set apart from ClienveldeNix.IsPaid; the list passes the payment's value at render time,
        /// and only this flag decides the active style.
        /// </summary>
        [Parameter] 
        public bool IsPaid { get; set; }

        /// <summary>
        /// True for payments that carry a communal context; the account line then shows a
        /// translated prefix before DisplayData.
        /// </summary>
        public bool ShowAccNumPefix => ClienveldeNix.CommunalInfoContext is not null;

        private string _amountAlert;
        /// <summary>
        /// Read once per parameter set and cleared whenever parameters are set; null becomes an empty
        /// string so the alert row below is skipped.
        /// </summary>
        public string AmountAlert => _amountAlert ??= ClienveldeNix.AmountAlert ?? string.Empty;

        protected override void OnParametersSet()
        {
            _amountAlert = null;
            base.OnParametersSet();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MainButton>(1);
            builder.AddComponentParameter(2, "CssClass",
                CssHelper.Combine("btn-base payment-details-btn-container payment-details-btn",
                    new[] { CssHelper.IfTrue(IsPaid, "active", null), CssClass }));
            // Wraps the OnClickAction this button receives, so the parent's callback, such as the
            // list's OnServiceClick, runs when the inner MainButton is tapped.
            builder.AddComponentParameter(3, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "number-column number-column-typo");
                content.OpenElement(7, "span");
                content.AddContent(8, Number);
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "service-name-column");

                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "service-name-row");
                // The icon is drawn only when ServiceType differs from its default value, and its
                // CSS class comes from ConverterHelpers.GetIconClass for that type.
                if (ClienveldeNix.ServiceType != default)
                {
                    content.OpenElement(13, "div");
                    content.AddAttribute(14, "class",
                        CssHelper.Combine("service-icon", new[] { ConverterHelpers.GetIconClass(ClienveldeNix.ServiceType, false, null, null) }));
                    content.CloseElement();
                }
                content.OpenElement(15, "span");
                content.AddContent(16, ClienveldeNix?.Service?.Name);
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(17, "div");
                content.AddAttribute(18, "class", "service-acc-num-row");
                if (ShowAccNumPefix)
                {
                    content.OpenComponent<Translate>(19);
                    content.AddComponentParameter(20, "Uid", -1);
                    content.AddComponentParameter(21, "DefaultValue", "О/р:");
                    content.CloseComponent();
                }
                content.OpenElement(22, "span");
                content.AddContent(23, ClienveldeNix?.DisplayData);
                content.CloseElement();
                content.CloseElement();

                content.CloseElement();

                content.OpenElement(24, "div");
                content.AddAttribute(25, "class", "sevice-price-column");

                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "pay-sum-row");
                content.OpenElement(28, "span");
                // The sum text comes from PaymentSumConverter for the whole payment and is
                // followed by a translated currency label.
                content.AddContent(29, PaymentSumConverter.GetPaySumStr(ClienveldeNix));
                content.CloseElement();
                content.OpenComponent<Translate>(30);
                content.AddComponentParameter(31, "Uid", 2354);
                content.AddComponentParameter(32, "DefaultValue", "грн");
                content.CloseComponent();
                content.CloseElement();

                // Shown only when the cached alert is non-empty, so a payment without an alert
                // adds no row at all.
                if (!string.IsNullOrEmpty(AmountAlert))
                {
                    content.OpenElement(33, "div");
                    content.AddAttribute(34, "class", "amount-alert-row");
                    content.OpenElement(35, "span");
                    content.AddContent(36, AmountAlert);
                    content.CloseElement();
                    content.CloseElement();
                }

                content.OpenElement(37, "div");
                content.AddAttribute(38, "class", "commission-row");
                content.OpenComponent<Translate>(39);
                content.AddComponentParameter(40, "Uid", 2416);
                content.AddComponentParameter(41, "DefaultValue", "Комісія: ");
                content.CloseComponent();
                content.OpenElement(42, "span");
                // A null payment leaves the commission span empty; otherwise MinRequiredCommission
                // is formatted through ToMoneyString with the C2 format string.
                content.AddContent(43, ClienveldeNix == null
                    ? null
                    : ToStringHelper.ToMoneyString(ClienveldeNix.MinRequiredCommission, "C2"));
                content.CloseElement();
                content.CloseElement();

                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
