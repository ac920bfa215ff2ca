/*
 * Lets the customer give a card number by typing it on the on-screen keyboard or by tapping a card
 * on the NFC reader. It then looks up a card-transfer service for the card's BIN, within a limit
 * worked out from the inserted cash and the cash already held. Each BIN change from
 * CreditCardInput starts a background lookup that sets SelectedService and rebuilds NewPayment,
 * and the next render shows the service icon and the commission. A tapped card first goes through
 * the base class, which applies it to NewPayment, and then its number is written into Pan, which
 * flows back into the input as its Text. Next stays disabled until the input reports it is
 * complete and a service has been found; clicking it stores the number on the payment and opens
 * phone entry.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CommissionGrid;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Nfc;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Processing.ClientServices;
using Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.CashToCard
{
    public class SelectCreditCardService : BaseSelectCardReaderPopup<SelectCreditCardServiceModel>
    {
        /// <summary>
        /// Set by the component reference capture during render, so it is only usable after the
        /// first render. OnNext reads the final number from this instance rather than from Pan.
        /// </summary>
        protected CreditCardInput CreditCardInput { get; set; } = null!;
        /// <summary>
        /// First digits reported by the input's BinChanged callback, passed unchanged to the
        /// service lookup.
        /// </summary>
        protected string? Bin { get; set; }
        /// <summary>
        /// Two-way bound to the input's Text: the input writes it through TextChanged, and a tapped
        /// card writes it through SetPanAsync.
        /// </summary>
        protected string? Pan { get; set; }
        protected Service? SelectedService { get; set; }
        /// <summary>
        /// Updated only by the input's IsCompleteChanged callback.
        /// </summary>
        public bool InputComplete { get; set; } = false;

        /// <summary>
        /// Placeholder shown as the header icon until a matching service is found; it is built from
        /// _defaultService in OnInitialized.
        /// </summary>
        private IClientService? _defaulveldeNix;

        private int _lookupVersion;

        private readonly Service _defaultService = new Service()
        {
            Image = new Content()
            {
                Path = "/static/media/Images/Logos/card-payments-logo.svg"
            },
            Activated = true
        };

        /// <summary>
        /// Example: a complete number whose BIN matches no service keeps Next disabled, and so does
        /// a found service while the input is still incomplete.
        /// </summary>
        protected bool IsNextButtonDisabled => !InputComplete || SelectedService is null;

        protected override void OnInitialized()
        {
            // AutoMapper turns the logo-only placeholder Service into a ClientService so that
            // ServiceButton can display it.
            var clientService = Mapper.Map<ClientService>(_defaultService);
            clientService.IsActive = true;
            _defaulveldeNix = clientService;

            base.OnInitialized();
        }

        protected override async Task<SuccessProcessResult> CardReaderOnCardInserted(CardData card)
        {
            // The base result is returned unchanged. By the time this runs, ProcessCardInserted
            // has already applied the card to NewPayment.
            var processResult = await base.CardReaderOnCardInserted(card);

            try
            {
                // A failure while setting Pan is only logged, and the base result is still
                // returned to ProcessCardInserted.
                if (card != null)
                    await SetPanAsync(card.Number);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return processResult;
        }

        private void FindConformingService()
        {
            // The lookup runs on the thread pool and is not awaited, so OnBinChangedAsync returns
            // at once. The refresh at the end therefore has to go through InvokeOnUiAsync.
            var version = Interlocked.Increment(ref _lookupVersion);
            var bin = Bin;
            _ = Task.Run(async () =>
            {
                try
                {
                    var maxDenomination = PaymentsReceiver.CurrentDenomination ?? 0;
                    // Example: a current denomination of 500 with MaxPossibleCash 120 gives a limit of
                    // 380. With no current denomination the limit becomes 0 minus MaxPossibleCash.
                    var maxCreditLimit = maxDenomination - ClienveldeNixsContext.MaxPossibleCash;

                    var service = await ServiceDictionary.FindCreditCardAdditionalServiceByCardNumberAsync(bin, maxCreditLimit);
                    if (version != Volatile.Read(ref _lookupVersion))
                        return;
                    // A null result clears SelectedService, which disables Next and hides the
                    // commission, while NewPayment keeps whatever value it had before.
                    SelectedService = service;

                    if (service is not null)
                    {
                        // The replacement payment is built for the found service, and the current
                        // NewPayment is handed to the factory along with it.
                        var newPayment = await CreateNewPayment(service, NewPayment);
                        if (version != Volatile.Read(ref _lookupVersion))
                            return;
                        NewPayment = newPayment;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    if (version != Volatile.Read(ref _lookupVersion))
                        return;
                    SelectedService = null;
                }

                await InvokeOnUiAsync(StateHasChanged);
            });
        }

        private Task OnBack()
        {
            UIManager.ShowChangeServiceSelection();
            return Task.CompletedTask;
        }

        private async Task OnNext()
        {
            // NewPayment is normally set by the base init or by the lookup. The fallback
            // dereferences SelectedService, and Next is only enabled while SelectedService is
            // non-null.
            IClienveldeNix payment = NewPayment ?? await CreatePayment(SelectedService!);

            var pan = CreditCardInput.Text;

            // The same number is stored both as the payment's acc_number input and as its display
            // text.
            payment.UpdateUserInput("acc_number", pan);
            payment.DisplayData = pan;

            RequisitesValidator.CheckingNfcCardNumber();
            UIManager.ShowPhoneEnterForChangeServicePopup(payment);
        }

        private Task OnBinChangedAsync(string args)
        {
            // Every BIN change starts a fresh lookup with the new value.
            Bin = args;
            FindConformingService();
            return Task.CompletedTask;
        }

        private async Task SetPanAsync(string pan)
        {
            // Called from the card reader path, so the re-render is dispatched onto the UI
            // context. The new Pan reaches CreditCardInput as its Text parameter on that render.
            Pan = pan;
            await InvokeOnUiAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "w-100-percent h-100-percent");
            builder.OpenComponent<PopupServicePageLayout>(2);
            builder.AddComponentParameter(3, "ShowCloseButton", false);
            builder.AddComponentParameter(4, "Body", (RenderFragment)BuildBody);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            // Each AddSection call uses three sequence numbers, so the starting numbers step by 3.
            // SectionContent renders its fragment into whichever SectionOutlet has the matching
            // section id.
            AddSection(builder, 0, PopupServicePageLayout.FooterButtonsSection, BuildFooterButtons);
            AddSection(builder, 3, PopupServiceHeader.HeaderServiceIconSection, BuildServiceIcon);
            AddSection(builder, 6, PopupServiceHeader.HeaderTextBlockSection,
                content => AddTranslation(content, 0, -1, "ВВЕДІТЬ НОМЕР КАРТКИ"));
            AddSection(builder, 9, PopupServiceHeader.SubHeaderTextBlockSection,
                content => AddTranslation(content, 0, -1, "Зарахування решти на карткку"));
            AddSection(builder, 12, PopupServicePageLayout.HeaderInfoBlockSection, BuildHeaderInfo);

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "service-page-content-wrapper max-heigth-690");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "service-page-left-section");

            builder.OpenComponent<CreditCardInput>(19);
            // The callbacks are created with this component as receiver, so Blazor re-renders the
            // page after each one fires. That re-render is what updates the Next button's Disabled
            // state.
            builder.AddComponentParameter(20, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value => InputComplete = value));
            builder.AddComponentParameter(21, "DisplayPattern", "****************");
            builder.AddComponentParameter(22, "DigitCount", (int?)4);
            builder.AddComponentParameter(23, "InputMediator", InputMediator);
            builder.AddComponentParameter(24, "CssClass", "width-660");
            builder.AddComponentParameter(25, "BinChanged", EventCallback.Factory.Create<string>(this, OnBinChangedAsync));
            builder.AddComponentParameter(26, "Text", Pan);
            builder.AddComponentParameter(27, "TextChanged", EventCallback.Factory.Create<string>(this, value => Pan = value));
            builder.AddComponentReferenceCapture(28, value => CreditCardInput = (CreditCardInput)value);
            builder.CloseComponent();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "service-page-left-section-under-input width-660");

            builder.OpenComponent<UseNfcPageBanner>(31);
            builder.AddComponentParameter(32, "NfcNotFound", (RenderFragment)BuildNfcNotFound);
            builder.CloseComponent();

            // The commission is rendered only once a service is found, and it shows the payment
            // built in FindConformingService.
            if (SelectedService is not null)
            {
                builder.OpenComponent<CommissionDisplayer>(33);
                builder.AddComponentParameter(34, "Payment", NewPayment);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "service-page-right-section");
            builder.OpenComponent<NumberKeyboard>(37);
            builder.AddComponentParameter(38, "InputMediator", InputMediator);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
            builder.CloseComponent();

            builder.OpenComponent<NextButton>(2);
            builder.AddComponentParameter(3, "Disabled", IsNextButtonDisabled);
            builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.CloseComponent();
        }

        private void BuildServiceIcon(RenderTreeBuilder builder)
        {
            // The two branches use different sequence numbers, so switching from the placeholder
            // to the found service replaces the ServiceButton instead of updating its parameters.
            if (SelectedService is null)
            {
                builder.OpenComponent<ServiceButton>(0);
                builder.AddComponentParameter(1, "ServiceData", _defaulveldeNix);
                builder.AddComponentParameter(2, "IgnoreIsActive", true);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ServiceButton>(3);
                builder.AddComponentParameter(4, "ServiceData", NewPayment?.Service);
                builder.AddComponentParameter(5, "IgnoreIsActive", true);
                builder.CloseComponent();
            }
        }

        private static void BuildHeaderInfo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "header-info-block header-info-txt");
            AddTranslation(builder, 2, 2498, "Переказ здійснюється на електронні платіжні засоби, емітовані банками України <br/>в національній валюті");
            builder.CloseElement();
        }

        private static void BuildNfcNotFound(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "service-page-left-section-under-input-text");
            builder.OpenElement(2, "p");
            // Only the translation id is passed, so no DefaultValue is set.
            AddTranslation(builder, 3, 1615);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Consumes sequence, sequence+1 and sequence+2; callers must leave these numbers free.
        /// </summary>
        private static void AddSection(RenderTreeBuilder builder, int sequence, object sectionId, RenderFragment content)
        {
            builder.OpenComponent<SectionContent>(sequence);
            builder.AddComponentParameter(sequence + 1, "SectionId", sectionId);
            builder.AddComponentParameter(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Consumes up to three sequence numbers starting at sequence. DefaultValue is added only
        /// when a default text is given.
        /// </summary>
        private static void AddTranslation(RenderTreeBuilder builder, int sequence, int uid, string? defaultValue = null)
        {
            builder.OpenComponent<Translate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Uid", uid);
            if (defaultValue != null)
                builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
            builder.CloseComponent();
        }
    }
}
