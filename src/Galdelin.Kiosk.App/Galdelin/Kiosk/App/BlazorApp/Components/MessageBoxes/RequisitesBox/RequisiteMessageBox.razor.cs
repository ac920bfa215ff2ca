/*
 * Shows a payment's details as a table of name and value rows, with a footer note and a close
 * button. During initialization it awaits the base setup and then asks the payment details
 * provider for rows for the payment stored in the model. The render loop prints those rows in
 * order. The footer text comes from kiosk properties and is read again on every render.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.RequisitesBox
{
    public class RequisiteMessageBox : PopupBase<RequisiteMessageBoxModel>
    {
        [Inject]
        private IPaymentDetailsProvider PaymentDetailsProvider { get; set; }

        [Inject]
        public IMediator Mediator { get; set; }

        [Inject]
        public IKioskPropertyProvider KioskPropertyProvider { get; set; }

        /// <summary>
        /// Details are looked up from Model.ClienveldeNix, not from this parameter.
        /// </summary>
        [Parameter]
        public IClienveldeNix ClienveldeNix { get; set; }

        protected bool UseMoreDetailsBtn { get; set; }
        protected IList<DetailsData> Details { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Runs after the base initialization has finished. It reads Model, so the model must
            // be set by then.
            await Update();
        }

        /// <summary>
        /// Replaces Details with a fresh result from the provider. When called outside
        /// initialization, the new rows appear only on the next render, because this method does
        /// not request one.
        /// </summary>
        public async Task Update()
        {
            var details = await PaymentDetailsProvider.GetDetailsDataAsync(Model.ClienveldeNix);

            Details = details;
        }

        /// <summary>
        /// GetString is given "" as the fallback for when the property is missing. Evaluated on
        /// every render, so property changes show up on the next render.
        /// </summary>
        public string FooterInfo => KioskPropertyProvider.GetString(KioskPropertyKeys.requisites_footer_info, "");

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
            __builder.AddAttribute(2, "b-adugujyg1m");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "details-container");
            __builder.AddAttribute(5, "b-adugujyg1m");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "header-text");
            __builder.AddAttribute(8, "b-adugujyg1m");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(9);
            __builder.AddComponentParameter(10, "Uid", 2576);
            __builder.AddComponentParameter(11, "DefaultValue", "ДЕТАЛЬНА ІНФОРМАЦІЯ ПО ПЛАТЕЖУ:");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\n        ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "detail-row-container");
            __builder.AddAttribute(15, "b-adugujyg1m");
            // Rows appear in the order the provider returned them. An empty list renders no rows,
            // but the header and footer are still shown.
            foreach (var detail in Details ?? Array.Empty<DetailsData>())
            {
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "detail-row");
                __builder.AddAttribute(18, "b-adugujyg1m");
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "key-column");
                __builder.AddAttribute(21, "b-adugujyg1m");
                __builder.AddContent(22, detail.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(23, "\n                    ");
                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "class", "value-column");
                __builder.AddAttribute(26, "b-adugujyg1m");
                __builder.AddContent(27, detail.Value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\n        ");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "footer-info");
            __builder.AddAttribute(31, "b-adugujyg1m");
            __builder.AddContent(32, FooterInfo);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\n    ");
            // The close button is bound to OnClose inherited from PopupBase.
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.ClosePopupButton>(34);
            __builder.AddComponentParameter(35, "CssClass", "message-box-close-btn");
            __builder.AddComponentParameter(36, "OnClickAction", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new System.Func<System.Threading.Tasks.Task>(this.OnClose)));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Carries the payment whose details Update requests from the provider.
    /// </summary>
    public class RequisiteMessageBoxModel : BasePopupModel
    {
        public IClienveldeNix ClienveldeNix { get; set; }
    }
}
