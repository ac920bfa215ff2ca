/*
 * Renders one bill's card as a hand-written render tree from the shared ClienveldeNix object. The
 * tree holds a change checkbox, the service button with name and details, an amount prompt, an
 * amount-with-commission button and a remove button. Ticking the checkbox writes IsDelivery
 * straight onto the payment before the parent is told through OnSelected. Amount entry goes to the
 * parent's callback when one is bound; otherwise it opens the enter-amount page through UIManager.
 * IsChangeEnabled and IsEnterAmountDisabled are recomputed on every render, so they always reflect
 * the payment's current flags.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.CommunalProperties;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.MultiplyServices.Primitives
{
    public class ServiceCard : BaseComponent
    {
        /// <summary>
        /// Added as an attribute to every element, including the raw markup for the arrow, so the
        /// scoped CSS selectors match them.
        /// </summary>
        private const string CssScope = "b-hpxefc6pot";

        [Inject] public IAppUIManager UIManager { get; set; }

        /// <summary>
        /// When true, the change checkbox is disabled whatever the payment's own flags say.
        /// </summary>
        [Parameter] public bool RestDisabled { get; set; }
        [Parameter] public IClienveldeNix ClienveldeNix { get; set; }
        /// <summary>
        /// Receives the new checked state together with the same ClienveldeNix instance, whose
        /// IsDelivery has already been set.
        /// </summary>
        [Parameter] public EventCallback<(bool selected, IClienveldeNix listData)> OnSelected { get; set; }
        [Parameter] public EventCallback<IClienveldeNix> EnterPayAmounntClick { get; set; }
        [Parameter] public EventCallback<IClienveldeNix> RemovePaymentClick { get; set; }

        /// <summary>
        /// All four conditions must hold. For example, a card payment that is not fixed-price and
        /// not prohibited, with RestDisabled false, is enabled. A null method type becomes the enum
        /// default through GetValueOrDefault, so it passes only if that default equals CARD.
        /// </summary>
        public bool IsChangeEnabled => !RestDisabled && !ClienveldeNix.ProhibitEditingOnMultipleServicesPage && !ClienveldeNix.IsFixedPriceReal &&
                                      (ClienveldeNix.PaymentMethod.GeveldeNixMethodType().GetValueOrDefault() == PaymentMethodTypes.CARD);

        /// <summary>
        /// Fixed-price bills and the change-receiving bill cannot have their amount entered by
        /// hand.
        /// </summary>
        public bool IsEnterAmountDisabled => ClienveldeNix.IsFixedPriceReal || ClienveldeNix.IsDelivery;

        /// <summary>
        /// Mutates the payment first, so the parent callback and the next render both see the new
        /// IsDelivery value. The re-render request is not awaited, so the callback's task is
        /// returned without waiting for it.
        /// </summary>
        protected Task OnSelectedChanged(bool selected)
        {
            ClienveldeNix.IsDelivery = selected;

            InvokeOnUiAsync(StateHasChanged);

            if (OnSelected.HasDelegate)
                return OnSelected.InvokeAsync((selected, ClienveldeNix));

            return Task.CompletedTask;
        }

        /// <summary>
        /// A bound parent callback replaces the default navigation entirely. Without one, the
        /// enter-amount page opens for this payment with both flags false.
        /// </summary>
        private async Task OnEnterPayAmounntClick()
        {
            if (EnterPayAmounntClick.HasDelegate)
                await EnterPayAmounntClick.InvokeAsync(ClienveldeNix);
            else
                UIManager.LoadEnterAmountPage(clienveldeNix: ClienveldeNix);
        }

        /// <summary>
        /// Forwards the payment to the parent through SafeInvokeAsync and returns its task.
        /// </summary>
        private Task OnRemovePaymentClick()
        {
            return RemovePaymentClick.SafeInvokeAsync(ClienveldeNix);
        }

        /// <summary>
        /// Sequence numbers are fixed per source position, so the diff can match frames across
        /// renders. The conditional blocks keep their own numbers, so showing or hiding them does
        /// not shift their siblings. A null payment renders nothing at all.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ClienveldeNix == null)
                return;

            builder.OpenElement(0, "div");
            // The active class marks the card currently chosen to receive the change.
            builder.AddAttribute(1, "class", CssHelper.Combine("service-card-container", CssHelper.IfTrue(ClienveldeNix.IsDelivery, "active", null)));
            builder.AddAttribute(2, CssScope);

            builder.OpenComponent<RestCheckBox>(3);
            builder.AddComponentParameter(4, "CssClass", "checkbox-rest");
            builder.AddComponentParameter(5, "IsChecked", ClienveldeNix.IsDelivery);
            // The checkbox reflects IsDelivery, and its change event is routed into
            // OnSelectedChanged.
            builder.AddComponentParameter(6, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, OnSelectedChanged));
            builder.AddComponentParameter(7, "Disabled", !IsChangeEnabled);
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n        ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "service-info-container");
            builder.AddAttribute(11, CssScope);

            builder.OpenComponent<ServiceButton>(12);
            builder.AddComponentParameter(13, "CssClass", "btn-service-size-60");
            builder.AddComponentParameter(14, "ServiceData", ClienveldeNix.Service);
            builder.AddComponentParameter(15, "IgnoreIsActive", true);
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\n            ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "service-description-container");
            builder.AddAttribute(19, CssScope);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "service-name-row");
            builder.AddAttribute(22, CssScope);
            // The type icon is drawn only when the payment has a service type other than None.
            if (ClienveldeNix.ServiceType != ServiceTypeIcon.None)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", CssHelper.Combine("icon-type", ConverterHelpers.GetIconClass(ClienveldeNix.ServiceType, false, null, null)));
                builder.AddAttribute(25, CssScope);
                builder.CloseElement();
            }
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "service-name");
            builder.AddAttribute(28, CssScope);
            builder.AddContent(29, ClienveldeNix.ServiceData.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n                ");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "service-details-row truncate");
            builder.AddAttribute(33, CssScope);
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "bold");
            builder.AddAttribute(36, CssScope);
            builder.AddContent(37, ClienveldeNix.DisplayData);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n\n        ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "info-pay-container");
            builder.AddAttribute(41, CssScope);
            // The prompt shows only when this card is not the change receiver and the amount is
            // missing or not positive. For example, a null input counts as 0 and shows it, while
            // 150 hides it. The container itself always renders, so its layout slot stays.
            if (!ClienveldeNix.IsDelivery && (ClienveldeNix.UserMoneyInput ?? 0m) <= 0m)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "stack-panel-horizontal enter-sum-label error");
                builder.AddAttribute(44, CssScope);
                builder.OpenComponent<Translate>(45);
                builder.AddComponentParameter(46, "CssClass", "enter-sum-text");
                builder.AddComponentParameter(47, "Uid", 2672);
                builder.AddComponentParameter(48, "DefaultValue", "ВВЕДІТЬ СУМУ ДО СПЛАТИ");
                builder.CloseComponent();
                // Raw markup gets no attributes from the builder, so the scope attribute is
                // concatenated into the string by hand.
                builder.AddMarkupContent(49, "\n                    <div class=\"arrow-down-bold-img\" " + CssScope + "></div>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(50, "\n\n        ");

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "pay-sum-container");
            builder.AddAttribute(53, CssScope);
            builder.OpenComponent<UserMoneyInputWithCommissionButton>(54);
            // Disabled for fixed-price bills and for the change receiver; IsRest tells the button
            // which of these cases applies to the card.
            builder.AddComponentParameter(55, "Disabled", IsEnterAmountDisabled);
            builder.AddComponentParameter(56, "UserMoneyInput", ClienveldeNix.UserMoneyInput);
            builder.AddComponentParameter(57, "PayCommission", (decimal?)ClienveldeNix.CommissionByPaySum);
            builder.AddComponentParameter(58, "EnterSumRequired", true);
            builder.AddComponentParameter(59, "IsRest", ClienveldeNix.IsDelivery);
            // Clicks go through OnEnterPayAmounntClick, which picks between the parent callback
            // and page navigation.
            builder.AddComponentParameter(60, "OnClickAction", EventCallback.Factory.Create(this, OnEnterPayAmounntClick));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(61, "\n\n        ");

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "util-detail-container");
            builder.AddAttribute(64, CssScope);
            builder.OpenComponent<MainButton>(65);
            builder.AddComponentParameter(66, "CssClass", "btn-base btn-delete-service btn-delete-service-image");
            // Removal is delegated entirely to the parent through OnRemovePaymentClick.
            builder.AddComponentParameter(67, "OnClickAction", EventCallback.Factory.Create(this, OnRemovePaymentClick));
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the outer card container opened first, balancing every element and component
            // opened above.
            builder.CloseElement();
        }
    }
}
