/*
 * Reports that the bank card cannot be used for the current service and, if the card's BIN belongs
 * to another service, offers to switch to it. At initialization the service found by the card
 * number is looked up; it becomes the offered Service only when it differs from the current item's
 * service, otherwise the popup tells the user to read or enter another card, depending on the
 * nfc_used variable. GoToService then either switches the current payment to the found service and
 * loads its page through MediatR or just closes the dialog. Close also invokes the model's OnClose
 * callback.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.MediatR.Commands;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Processing.ClientServices;
using Interfaces.Languages;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CreditСardNotSupported
{
    /// <summary>
    /// Popup model; CardNumber is the number whose BIN is looked up.
    /// </summary>
    public class CreditСardNotSupportedPopupModel : BasePopupModel
    {
        public string CardNumber { get; init; }
    }

    /// <summary>
    /// Сообщение об ошибке перед открытием сервиса
    /// </summary>
    public class CreditСardNotSupportedPopup : PopupBase<CreditСardNotSupportedPopupModel>
    {
        private const string CssScope = "b-4wuae2bbdz";

        [Inject]
        public IDBServices Services { get; set; }

        [Inject]
        public ILanguageContext LanguageContext { get; set; }

        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        [Inject]
        public IMapper Mapper { get; set; }

        [Inject]
        public IMediator Mediator { get; set; }

        /// <summary>
        /// Non-null only when a service different from the current one was found for the card;
        /// rendering and GoToService branch on it.
        /// </summary>
        protected IClientService Service { get; set; }

        /// <summary>
        /// The raw service record from the lookup; it is kept even when Service is null, and
        /// GoToService assigns this record, not the mapped Service, to the current item.
        /// </summary>
        protected Data.Model.Services.Service ServiceData { get;  set; }

        /// <summary>
        /// True when the current item's nfc_used variable equals "1"; it is read only when no other
        /// service is offered and chooses between the "read" and "enter another card" texts.
        /// </summary>
        protected bool NfcUsed { get; set; }

        protected override async Task OnInitializedAsync()
        {
            var serviceData = await Services.ServiceByCardNumberBINAsync(Model.CardNumber);
            ServiceData = serviceData;

            if (ServiceData != null)
            {
                // A match with the current item's own service leaves Service null, because
                // offering the same service would not help; for example, if the BIN maps to
                // service 12 and the current service is 12, the "another card" branch is shown.
                Service = ServiceData.Id == ClienveldeNixsContext.CurrentItem?.Service?.Id
                    ? null
                    : Mapper.Map<ClientService>(ServiceData);
            }

            if (Service == null)
            {
                // CurrentItem is dereferenced without a null check on this path.
                NfcUsed = ClienveldeNixsContext.CurrentItem.Variables.GetValueFor<string>("nfc_used") == "1";
            }

            await base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "message-box-background message-box-typography message-box");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "header-wrapper stack-panel-horizontal");
            builder.AddAttribute(5, CssScope);
            builder.AddMarkupContent(6, $"<div class=\"card-not-supported-img\" {CssScope}></div>");
            builder.OpenElement(7, "h1");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, Translation(2323, "СЕРВІС НЕ ПІДТРИМУЄ ЦЮ КАРТКУ"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "p");
            builder.AddAttribute(14, CssScope);
            builder.AddContent(15, Translation(2324, "Карту вашого банку не можна використати для цього сервісу"));
            builder.CloseElement();

            // Null Service means no alternative: the green button then calls GoToService, which
            // only closes the dialog.
            if (Service == null)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "stack-panel-vertical");
                builder.AddAttribute(20, CssScope);

                builder.OpenElement(21, "p");
                builder.AddAttribute(22, "class", "bold");
                builder.AddAttribute(23, CssScope);
                if (NfcUsed)
                {
                    builder.AddContent(24, Translation(2327, "Ви можете зчитати іншу картку"));
                }
                else
                {
                    builder.AddContent(27, Translation(2586, "Ви можете ввести іншу картку"));
                }
                builder.CloseElement();

                builder.OpenComponent<GreenSolidButton>(31);
                builder.AddComponentParameter(32, "CssClass", "btn-go-green");
                builder.AddComponentParameter(33, "OnClickAction", EventCallback.Factory.Create(this, GoToService));
                builder.AddComponentParameter(34, "ChildContent", Translation(2326, "Перейти"));
                builder.CloseComponent();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "stack-panel-vertical");
                builder.AddAttribute(40, CssScope);

                builder.OpenElement(41, "p");
                builder.AddAttribute(42, "class", "green-heder");
                builder.AddAttribute(43, CssScope);
                builder.AddContent(44, Translation(2325, "ПЕРЕЙДІТЬ НА ПОТРІБНИЙ СЕРВІС"));
                builder.CloseElement();

                builder.AddMarkupContent(47, $"<div class=\"arrow-down-bold-img\" {CssScope}></div>");

                // The alternative service is shown as a service tile; clicking it calls the same
                // GoToService as the green button.
                builder.OpenComponent<ServiceButton>(48);
                builder.AddComponentParameter(49, "CssClass", "btn-service-select-credit-service-popup");
                builder.AddComponentParameter(50, "ServiceData", Service);
                builder.AddComponentParameter(51, "OnClickAction", EventCallback.Factory.Create(this, GoToService));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.OpenComponent<ClosePopupButton>(52);
            builder.AddComponentParameter(53, "CssClass", "message-box-close-btn");
            builder.AddComponentParameter(54, "OnClickAction", EventCallback.Factory.Create(this, Close));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Переводимый текст
        /// </summary>
        private static RenderFragment Translation(int uid, string defaultValue) => builder =>
        {
            builder.OpenComponent<Translate>(0);
            builder.AddComponentParameter(1, "Uid", uid);
            builder.AddComponentParameter(2, "DefaultValue", defaultValue);
            builder.CloseComponent();
        };

        #region action methods

        private void Close()
        {
            // The OnClose callback is started but not awaited, so the dialog closes without
            // waiting for it to finish.
            Model.OnClose.InvokeAsync();
            UIManager.CloseDialogWindow(true);
        }

        private async Task GoToService()
        {
            if (Service != null)
            {
                // Switches the current payment to the matched service before the page load, so
                // LoadServicePage receives the item already carrying the new service.
                ClienveldeNixsContext.CurrentItem.SetService(ServiceData);

                await Mediator.Send(new LoadServicePage(ClienveldeNixsContext.CurrentItem));
            }

            // Runs on both branches, after the page load has been awaited when a service was
            // offered.
            UIManager.CloseDialogWindow(true);
        }

        #endregion
    }
}
