/*
 * Runs the card top-up screen. On load it does one of three things: it forwards straight on from
 * the combined entry page, it restores a card number entered earlier, or it takes the number left
 * by the card reader and may skip the page. A number counts only after two checks in a set order,
 * AccountsValidator.CheckCardNumber and then ValidateCardNumber. OnNext runs both checks on every
 * path before handing control to payment-method selection or to the phone-number and requisites
 * checks. Card insertions and the commission-warning callback both go through SkipPageIfNeeded,
 * which sets the skip flags and then calls OnNext.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.AreYouHere;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Nfc;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Utilities;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Ad;
using Galdelin.Kiosk.Data.BusinessObjects.Payments;
using Galdelin.Kiosk.App.MediatR.Commands;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CreditCard
{
    /// <summary>
    /// The page renders inside ServicePageLayout, and the SectionContent blocks in BuildRenderTree
    /// fill that layout's footer and header slots.
    /// </summary>
    [Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]
    [Route("/CreditCard/CardNumberEnter")]
    public class CardNumberEnter : CardNumberEnterVM
    {
        /// <summary>
        /// This attribute is added to every element and written into every raw markup string, so
        /// scoped CSS rules match all of them; it must stay identical everywhere it appears.
        /// </summary>
        private const string CssScope = "b-atmayzi7wy";

        /// <summary>
        /// One instance is passed to both CreditCardInput and NumberKeyboard in the render tree,
        /// which links the on-screen keys to the input.
        /// </summary>
        [Inject] public IInputMediator InputMediator { get; set; }
        [Inject] public AreYouHereService AreYouHereService { get; set; }
        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree, so it stays null until the first
        /// render.
        /// </summary>
        protected CreditCardInput CreditCardInput { get; set; }

        /// <summary>
        /// Written by CreditCardInput's IsCompleteChanged callback and read only through
        /// IsNextButtonDisabled.
        /// </summary>
        public bool InputComplete { get; set; } = false;
        /// <summary>
        /// Both conditions must hold to enable Next; for example, a complete number with IsAgreed
        /// false still gives true, so the button stays disabled.
        /// </summary>
        protected override bool IsNextButtonDisabled => !IsAgreed || !InputComplete;

        protected override async Task OnLoadedAsync()
        {
            // A true result means OnNext has already run from the combined page, so base loading
            // is skipped entirely.
            if (await AutoNextFromCombinedPageAsync()) return;

            // A stored acc_number is kept in LastCard, and in that case the card-reader value
            // below is never looked at.
            string lastCard = LastCard = ClienveldeNix?.Variables.TryGetStringValueFor("acc_number");

            if (string.IsNullOrEmpty(lastCard))
            {
                // With no earlier number, the value left by the card reader is applied; it may be
                // null or empty.
                string readedPan = ClienveldeNix?.Variables.TryGetStringValueFor("card_reader_value");
                await SetPanAsync(readedPan);

                // For an unsupported BIN on the default service the page stays put, so
                // OnPageReadyAsync can show the commission warning first; that warning's callback
                // retries the skip.
                if (!IsUnknownBinOnDefaultService)
                    await SkipPageIfNeeded();
            }

            await base.OnLoadedAsync();
        }

        /// <summary>
        /// Returns true only when CombinedPageAutoNext.Consume reports true and the stored number
        /// passes both card checks; by then OnNext has already run. Every other outcome returns
        /// false and lets normal loading continue.
        /// </summary>
        private async Task<bool> AutoNextFromCombinedPageAsync()
        {
            if (!CombinedPageAutoNext.Consume(GlobalVariables))
                return false;

            string enteredPan = ClienveldeNix?.Variables.TryGetStringValueFor("acc_number");
            if (!string.IsNullOrEmpty(enteredPan)
                && AccountsValidator.CheckCardNumber(enteredPan)
                && ValidateCardNumber(enteredPan))
            {
                Logger.LogInformation("Автоперехід далі з комбінованої сторінки: номер картки введено правильно.");

                LastCard = enteredPan;
                await SetPanAsync(enteredPan);
                // Dialogs are kept open and the page is marked for skipping before OnNext, in the
                // same order as in SkipPageIfNeeded.
                NeedCloseDialogPopupWindows = false;
                NeedSkipThisPage = true;
                await OnNext();
                return true;
            }

            // The fallback path closes the dialog window.
            UIManager.CloseDialogWindow();
            return false;
        }

        protected override async Task OnPageReadyAsync()
        {
            // For an unknown BIN on the default service, base readiness is never run.
            // IsPreinfoShown makes the warning appear at most once for each payment, even if this
            // method is called again.
            if (IsUnknownBinOnDefaultService)
            {
                var currenveldeNix = ClienveldeNix;
                if (currenveldeNix is not null && !currenveldeNix.IsPreinfoShown)
                {
                    currenveldeNix.IsPreinfoShown = true;
                    ShowCommissionWarning();
                }
                return;
            }

            await base.OnPageReadyAsync();
        }

        private void ShowCommissionWarning()
        {
            Logger.LogInformation("BIN карти не заведений, клієнт на універсальному сервісі показуємо попередження про комісію.");

            // The callback checks NeedSkipCardPage and Pan again, so the skip happens only when a
            // number is already present, for example one from the card reader; 30 is passed to the
            // popup unchanged.
            UIManager.ShowCashToCardWithCommissionWarn(async () =>
            {
                if (NeedSkipCardPage && !string.IsNullOrEmpty(Pan))
                    await SkipPageIfNeeded();
            }, 30);
        }

        /// <summary>
        /// Returns true only when it moved on. CardReaderOnCardInserted turns that result into its
        /// NeedCloseDialogWindow flag.
        /// </summary>
        private async Task<bool> SkipPageIfNeeded()
        {
            if (!string.IsNullOrEmpty(Pan) && NeedSkipCardPage)
            {
                Logger.LogInformation("Перехід на наступну сторінку по прараметру SkipPageWhenReadingViaNFC.");

                NeedCloseDialogPopupWindows = false;
                NeedSkipThisPage = true;
                await OnNext();
                return true;
            }
            return false;
        }

        public async Task OnNext()
        {
            // Called first on every attempt, including attempts rejected by the checks below.
            await ClearByCard();

            // The format check comes first, so a malformed number gets the generic
            // incorrect-number message rather than the unsupported-card popup.
            if (!AccountsValidator.CheckCardNumber(Pan))
            {
                UIManager.ShowInfoMessageBox(MessageBoxDefaultMessages.CardNumberIsIncorrect);
                return;
            }

            if (!ValidateCardNumber(Pan))
            {
                // A well-formed number outside the supported ranges shows the unsupported-card
                // popup, with ClearCardDataAsync passed as its callback.
                UIManager.ShowCreditСardNotSupportedPopup(Pan, 30, ClearCardDataAsync);
                return;
            }

            // On the all-types first screen the mediator receives OnNextInternal as a callback. A
            // true reply ends this method, so OnNextInternal is not called again here.
            if (ClienveldeNixsContext.PaymentMethod == PaymentMethod.AllTypesFirstScreen.GetId())
                if (await Mediator.Send(new LoadPaymentMethodSelectionIfNeeded(OnNextInternal)))
                    return;

            await OnNextInternal();
        }

        protected async Task OnNextInternal()
        {
            // Requisites validation starts only from the callback given to
            // CheckIfNeedEnterPhoneNumber, never directly.
            await PagePreValidator.CheckIfNeedEnterPhoneNumber(async () =>
            {
                RequisitesValidator.BeginValidate();
            });
        }

        private async Task OnOffer()
        {
        }

        protected override async Task<SuccessProcessResult> CardReaderOnCardInserted(global::Interfaces.CardData card)
        {
            // The base result object is reused and returned on every path. Any exception from the
            // checks below is logged and swallowed, and the base result is returned as it is.
            var processResult = await base.CardReaderOnCardInserted(card);

            try
            {
                if (card is not null)
                {
                    // Only the range check runs here; the format check runs later, inside OnNext.
                    if (ValidateCardNumber(card.Number))
                    {
                        // ClearByCardreader receives the inserted number before it is set as Pan.
                        await ClearByCardreader(card.Number);

                        await SetPanAsync(card.Number);

                        // When the page has skipped ahead, the dialog window must not be closed,
                        // so the flag is the inverse of the skip result.
                        processResult.NeedCloseDialogWindow = !(await SkipPageIfNeeded());

                        return processResult;
                    }
                    else
                    {
                        UIManager.ShowCreditСardNotSupportedPopup(card.Number, 30, ClearCardDataAsync);
                        // The dialog window stays open so the unsupported-card popup just shown
                        // stays visible.
                        processResult.NeedCloseDialogWindow = false;

                        Logger.LogInformation("BIN карти не збігаються з налаштованим BIN.");
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, null);
            }

            return processResult;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals and must stay unique and stable across renders.
            // The helper fragments use the gaps between them: 3 to 12 for the footer, 17 to 19 for
            // the header text, 24 to 29 for the header info and 55 to 65 for the NFC fragment.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderFooterButtons);
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\n\n");

            builder.OpenComponent<SectionContent>(14);
            builder.AddComponentParameter(15, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderHeaderText);
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\n\n");

            builder.OpenComponent<SectionContent>(21);
            builder.AddComponentParameter(22, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)RenderHeaderInfo);
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\n\n");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(33, CssScope);

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "service-page-left-section");
            builder.AddAttribute(36, CssScope);

            builder.OpenComponent<CreditCardInput>(37);
            // Each change updates InputComplete, and IsNextButtonDisabled uses it on the next
            // render.
            builder.AddComponentParameter(38, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, val => InputComplete = val));
            // The sixteen asterisks are the fallback passed to GetValueOrDefault. If
            // InputParamData is null, this parameter and both masks are null.
            builder.AddComponentParameter(39, "DisplayPattern", InputParamData?.DisplayPattern.GetValueOrDefault("****************"));
            builder.AddComponentParameter(40, "CompleteMask", InputParamData?.CompleteMask);
            builder.AddComponentParameter(41, "ProcessMask", InputParamData?.ProcessMask);
            builder.AddComponentParameter(42, "DigitCount", (int?)4);
            builder.AddComponentParameter(43, "InputMediator", InputMediator);
            builder.AddComponentParameter(44, "CssClass", "width-660");
            builder.AddComponentParameter(45, "BindToProperty", "acc_number");
            // Text and TextChanged form a two-way binding: edits in the input are written back to
            // Pan, and a Pan set by SetPanAsync is shown on the next render.
            builder.AddComponentParameter(46, "Text", Pan);
            builder.AddComponentParameter(47, "TextChanged", EventCallback.Factory.Create<string>(this, value => Pan = value));
            builder.AddComponentReferenceCapture(48, component => CreditCardInput = (CreditCardInput)component);
            builder.CloseComponent();
            builder.AddMarkupContent(49, "\n\n        ");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "service-page-left-section-under-input");
            builder.AddAttribute(52, CssScope);

            builder.OpenComponent<UseNfcPageBanner>(53);
            builder.AddAttribute(54, "NfcNotFound", (RenderFragment)RenderNfcNotFound);
            builder.CloseComponent();
            builder.AddMarkupContent(66, "\n\n            ");

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "info-credit-card-sum info-credit-card-sum-text");
            builder.AddAttribute(69, CssScope);
            builder.AddMarkupContent(70, "<div class=\"info-image\" " + CssScope + "></div>\n                ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, CssScope);

            builder.OpenElement(73, "p");
            builder.AddAttribute(74, CssScope);
            // AddTranslate uses three sequence numbers here, 75 to 77, so the next literal is 78.
            AddTranslate(builder, 75, 2499, "Ви можете провести оплату без авторизації на суму:");
            builder.AddMarkupContent(78, "<br " + CssScope + ">");

            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "bold");
            builder.AddAttribute(81, CssScope);
            builder.OpenComponent<Translate>(82);
            builder.AddComponentParameter(83, "Uid", 2542);
            builder.AddComponentParameter(84, "DefaultValue", "від {0:N0} ");
            // The two Translate components format the fixed bounds 5 and 5000 into their default
            // texts.
            builder.AddComponentParameter(85, "FormatParam", 5);
            builder.CloseComponent();
            builder.AddContent(86, " ");
            builder.OpenComponent<Translate>(87);
            builder.AddComponentParameter(88, "Uid", 2543);
            builder.AddComponentParameter(89, "DefaultValue", "до {0:N0}грн");
            builder.AddComponentParameter(90, "FormatParam", 5000);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(91, "\n                    ");

            builder.OpenElement(92, "p");
            builder.AddAttribute(93, "class", "info-credit-card-sum-small");
            builder.AddAttribute(94, CssScope);
            AddTranslate(builder, 95, 2501, "Для збільшення ліміту потрібно буде пройти авторизацію");
            builder.CloseElement();

            // These closes, in order, end the unnamed div, the info-credit-card-sum div, the
            // under-input div and the left section; the span and the first paragraph were already
            // closed above.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(98, "\n    ");

            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "service-page-right-section");
            builder.AddAttribute(101, CssScope);

            builder.OpenComponent<NumberKeyboard>(102);
            builder.AddComponentParameter(103, "InputMediator", InputMediator);
            builder.CloseComponent();
            builder.AddMarkupContent(104, "\n        ");

            builder.OpenComponent<AgreementSmall>(105);
            builder.AddComponentParameter(106, "IsAgreed", IsAgreed);
            builder.AddComponentParameter(107, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, value => IsAgreed = value));
            builder.CloseComponent();

            builder.CloseElement();
            // Closes the content wrapper opened at the top, which leaves the right section nested
            // inside it.
            builder.CloseElement();
        }

        private void RenderFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(3);
            // Back passes true to Router.NavigateBack.
            builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, () => Router.NavigateBack(true)));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\n    ");
            builder.OpenComponent<HomeButton>(6);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n    ");
            builder.OpenComponent<OfferButton>(8);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n    ");
            builder.OpenComponent<NextButton>(10);
            // Disabled is read from IsNextButtonDisabled each time this fragment renders.
            builder.AddComponentParameter(11, "Disabled", IsNextButtonDisabled);
            // Tapping Next calls the same OnNext that the auto-skip paths use, so it runs the same
            // checks.
            builder.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.CloseComponent();
        }

        private static void RenderHeaderText(RenderTreeBuilder builder)
        {
            AddTranslate(builder, 17, 2451, "ПОПОВНЕННЯ КАРТКИ");
        }

        private static void RenderHeaderInfo(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "header-info-block header-info-txt");
            builder.AddAttribute(26, CssScope);
            AddTranslate(builder, 27, 2498, "Переказ здійснюється на електронні платіжні засоби, емітовані банками України <br/>в національній валюті");
            builder.CloseElement();
        }

        private static void RenderNfcNotFound(RenderTreeBuilder builder)
        {
            // This fragment is passed to UseNfcPageBanner as its NfcNotFound content and shows the
            // entry prompt and an ad banner for AdPlace.CreditCardPage.
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "service-page-left-section-under-input-text");
            builder.AddAttribute(57, CssScope);
            builder.OpenElement(58, "p");
            builder.AddAttribute(59, CssScope);
            AddTranslate(builder, 60, 1742, "Введіть номер картки");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n                    ");
            builder.OpenComponent<AdBanner>(64);
            builder.AddComponentParameter(65, "Place", AdPlace.CreditCardPage);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence, sequence + 1 and sequence + 2, so each caller must leave two free numbers
        /// after the one it passes; for example, 95 takes 95 to 97.
        /// </summary>
        private static void AddTranslate(RenderTreeBuilder builder, int sequence, int uid, string defaultValue)
        {
            builder.OpenComponent<Translate>(sequence);
            builder.AddComponentParameter(sequence + 1, "Uid", uid);
            builder.AddComponentParameter(sequence + 2, "DefaultValue", defaultValue);
            builder.CloseComponent();
        }
    }
}
