/*
 * Drives the amount-entry page. Keypad presses reach the money input through a shared
 * InputMediator, and each change is written into the payment and checked against its limits. The
 * check then enables Next, clears the input, or redirects to a verification page. On load the
 * previous amount is set aside so Back and Home can restore it, and on unload the multi-service
 * confirmation limit is read back. Next stores the amount and total, then passes control to the
 * caller's action or to the default flow.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MoneyInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CommissionGrid;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaySumRange;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using static Utilities.ExtensionHelpers.ConverterHelper;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.AdditionalPages.EnterAmountPage
{
    /// <summary>
    /// The page is routed at its own path and rendered inside ServicePageLayout, whose footer and
    /// header sections it fills through SectionContent.
    /// </summary>
    [LayoutAttribute(typeof(ServicePageLayout))]
    [Route("/AdditionalPages/EnterAmount")]
    public class EnterAmount : PageBase
    {
        /// <summary>
        /// This scope attribute goes on every element the page emits, so the rules in the page's
        /// isolated stylesheet match only its own markup.
        /// </summary>
        private const string CssScope = "b-j6mg5lhv2k";

        [Inject]
        public IInputMediator InputMediator { get; set; } = null!;

        [Inject]
        private IVerificationManager VerificationManager { get; set; } = null!;

        /// <summary>
        /// Params is null when the page was opened without EnterAmountParams. In that case
        /// AllowNullInput is false and Payment uses the shared ClienveldeNix.
        /// </summary>
        protected EnterAmountParams? Params => PageParamsBase as EnterAmountParams;
        protected bool AllowNullInput => Params?.AllowNullInput ?? false;
        protected decimal CashSum => Payment.PaySumWithCommission;

        protected UserMoneyInput InputMoneyInput { get; set; } = null!;
        /// <summary>
        /// Holds the amount that was in the payment before the page opened. Back and Home write it
        /// back, so leaving the page keeps the earlier value.
        /// </summary>
        protected decimal? UserMoneyInputReserv { get; set; }
        protected override bool IsNextButtonDisabled => NextButtonDisabled;

        protected IClienveldeNix Payment => Params?.ClienveldeNix ?? ClienveldeNix;
        /// <summary>
        /// These are the limits shown in the header. Input validation uses ServiceData.PayMin and
        /// VerificationMaxPossibleCashWithoutComission instead.
        /// </summary>
        public decimal PayMin { get; private set; }
        public decimal PayMax { get; private set; }

        /// <summary>
        /// The page starts from an empty amount. The old amount is kept in UserMoneyInputReserv
        /// before input and cash are cleared. Next starts enabled only when an empty amount is
        /// allowed.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            UserMoneyInputReserv = Payment.UserMoneyInput;
            Payment.UserMoneyInput = null;
            Payment.UserMoneyCash = null;
            NextButtonDisabled = !AllowNullInput;

            PayMin = Payment?.PayMin ?? 0.01m;

            // In multi-service mode the confirmation limit stays cleared while the page is open,
            // and OnUnloaded reads it back.
            if (ClienveldeNixsContext.IsMultiService)
            {
                Payment.PayMaxWithoutClientConfirmation = null;
            }

            PayMax = Payment.VerificationMaxPossibleCashWithoutComissionToShow;

            return base.OnInitializedAsync();
        }


        /// <summary>
        /// Undoes the multi-service change from OnInitializedAsync by reading
        /// client_non_identified_pay_max_balance from the payment. A missing value leaves the limit
        /// null.
        /// </summary>
        public override void OnUnloaded()
        {
            if (ClienveldeNixsContext.IsMultiService)
            {
                Payment.PayMaxWithoutClientConfirmation = Payment.GetValueFor<string>("client_non_identified_pay_max_balance")?.ToNullableDecimal();
            }

            base.OnUnloaded();
        }

        /// <summary>
        /// Runs on every change from the money input, and zero is stored as null, meaning no
        /// amount. Example with ServiceData.PayMin 10 and a verification cash limit of 5000: 250 is
        /// in range and enables Next; 0 enables Next only when AllowNullInput is set; 6000 disables
        /// Next and then goes through the redirect checks below.
        /// </summary>
        private async Task OnMoneyInputChanged(decimal args)
        {
            bool allowNullInput = AllowNullInput;

            Payment.UserMoneyInput = args == decimal.Zero ? null : args;

            bool emptyInputIsValid = allowNullInput && args == 0;

            // The range check rejects zero even when PayMin allows it, so an empty entry passes
            // only through emptyInputIsValid.
            bool isInValidRange = args != decimal.Zero && args >= Payment.ServiceData.PayMin && args <= Payment.VerificationMaxPossibleCashWithoutComission;

            if (isInValidRange || emptyInputIsValid)
            {
                // StateHasChanged is called only when the flag actually flips, which avoids a
                // re-render on every keystroke.
                if (NextButtonDisabled)
                {
                    NextButtonDisabled = false;
                    await InvokeOnUiAsync(StateHasChanged);
                }
            }
            else
            {
                // In this branch isInValidRange is false, so Next ends up disabled.
                var nextButtonDisabled = !isInValidRange;

                if (NextButtonDisabled != nextButtonDisabled)
                {
                    NextButtonDisabled = nextButtonDisabled;
                    await InvokeOnUiAsync(StateHasChanged);
                }

                // For a single-service payment with a confirmation limit, an amount above that
                // limit sends the customer to LoadFinTelVerificationPage, and the amount is
                // cleared first. For example, with a limit of 1000 an input of 1500 leaves the
                // page.
                if (!ClienveldeNixsContext.IsMultiService
                    && Payment.UseMaxWithoutClientConfirmation
                    && Payment.PayMaxWithoutClientConfirmation!.Value < Payment.UserMoneyInput)
                {
                    Logger.LogInformation("Введено суму більше ніж дозволено внести без підтвердження клієнта. Переходимо на підтвердження клієнта.");
                    Payment.UserMoneyInput = null;
                    await PagePreValidator.LoadFinTelVerificationPage();
                    return;
                }

                // When the amount is above the cash limit and the client cannot be verified, a
                // limit message is shown and the input is wiped through the captured component
                // reference.
                if (args > Payment.VerificationMaxPossibleCashWithoutComission && !ClienveldeNixsContext.CanBeVerified)
                {
                    UIManager.ShowMessageBoxLimitExceeded(null, returnToDefault: false);
                    await InputMoneyInput.ClearAll();
                    return;
                }
            }

            // This check runs for valid and invalid amounts alike. An amount above the service
            // PayMax, with verification possible, leaves the page. OnBack first restores the
            // reserved amount and runs the back action, then the verification start page loads,
            // and only after that are amount and cash cleared.
            if (Payment.ServiceData.PayMax is not null
                && (Payment.UserMoneyInput ?? 0) > Payment.ServiceData.PayMax
                && ClienveldeNixsContext.CanBeVerified)
            {
                await OnBack();
                await VerificationManager.LoadStartVerificationPage();
                Payment.UserMoneyCash = null;
                Payment.UserMoneyInput = null;
            }
        }

        /// <summary>
        /// Repeats the PayMax-to-verification rule from OnMoneyInputChanged before the amount is
        /// committed.
        /// </summary>
        private Task OnNext()
        {
            if (Payment.ServiceData.PayMax is not null && Payment.UserMoneyInput > Payment.ServiceData.PayMax && ClienveldeNixsContext.CanBeVerified)
            {
                VerificationManager.LoadStartVerificationPage();
                return Task.CompletedTask;
            }

            // Only a real amount sets the cash to pay to the sum with commission and marks the
            // price as entered. An empty amount is still recorded as pay_sum 0.
            if (Payment.UserMoneyInput != null)
            {
                Logger.LogInformation($"Введення суми: {Payment.UserMoneyInput.Value:N2}, Комісія: {Payment.Commission:N2}, Разом : {Payment.PaySumWithCommission:N2}");
                Payment.UserMoneyCash = Payment.PaySumWithCommission;

                Payment.FixedPriceEntered = true;
            }

            Payment.UpdateUserInput("pay_sum", Payment.UserMoneyInput.GetValueOrDefault());

            // The optional OnNextAction is handed to InvokeNullable, with DefaultNext as the
            // alternative when no action was supplied.
            var onNextAction = Params?.OnNextAction;
            return onNextAction.InvokeNullable(DefaultNext);
        }

        /// <summary>
        /// Restores the amount held before the page opened and lets ClienveldeNixsContext re-check
        /// the payment method before the back action runs.
        /// </summary>
        private Task OnBack()
        {
            Payment.UserMoneyInput = UserMoneyInputReserv;
            ClienveldeNixsContext.EnsureCorrecveldeNixMethod();
            var onBackAction = Params?.OnBackAction;
            return onBackAction.InvokeNullable(DefaultBack);
        }

        /// <summary>
        /// Does the same restore as OnBack, without the payment-method check, then runs the
        /// main-menu action with DefaultHome as its alternative.
        /// </summary>
        private Task OnHome()
        {
            Payment.UserMoneyInput = UserMoneyInputReserv;
            var onMainMenuAction = Params?.OnMainMenuAction;
            return onMainMenuAction.InvokeNullable(DefaultHome);
        }

        /// <summary>
        /// The default Next only starts requisite validation through RequisitesValidator; the page
        /// itself does not navigate.
        /// </summary>
        private Task DefaultNext()
        {
            RequisitesValidator.BeginValidate();
            return Task.CompletedTask;
        }

        private Task DefaultBack()
        {
            UIManager.NavigateBack();
            return Task.CompletedTask;
        }

        private Task DefaultHome()
        {
            UIManager.LoadDefaultPage();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sequence numbers are fixed at each call site so Blazor's diffing can match frames across
        /// renders, and reusing or reordering them would break updates. The three SectionContent
        /// blocks fill slots owned by the layout and header components.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderFooterButtons);
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(19);
            builder.AddComponentParameter(20, "SectionId", ServiceHeader.HeaderTextBlockSection);
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)RenderHeaderText);
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(26);
            builder.AddComponentParameter(27, "SectionId", ServicePageLayout.HeaderInfoBlockSection);
            builder.AddComponentParameter(28, "ChildContent", (RenderFragment)RenderHeaderInfo);
            builder.CloseComponent();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(35, CssScope);

            RenderLeftSection(builder);
            RenderRightSection(builder);

            builder.CloseElement();
        }

        /// <summary>
        /// Disabled reads NextButtonDisabled, so the button follows the flag set in
        /// OnMoneyInputChanged once StateHasChanged re-renders. The label formats CashSum, which is
        /// the total with commission.
        /// </summary>
        private void RenderFooterButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackButton>(3);
            builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
            builder.CloseComponent();

            builder.OpenComponent<HomeButton>(6);
            builder.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnHome));
            builder.CloseComponent();

            builder.OpenComponent<GreenSolidButton>(9);
            builder.AddComponentParameter(10, "CssClass", "font-size-32 btn-next-big-size");
            builder.AddComponentParameter(11, "Disabled", IsNextButtonDisabled);
            builder.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Translate>(14);
                content.AddComponentParameter(15, "Uid", 2350);
                content.AddComponentParameter(16, "DefaultValue", "СПЛАТИТИ {0:C} ₴");
                content.AddComponentParameter(17, "FormatParam", CashSum);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderHeaderText(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Translate>(22);
            builder.AddComponentParameter(23, "Uid", 2339);
            builder.AddComponentParameter(24, "DefaultValue", "ВВЕДІТЬ СУМУ ПОПОВНЕННЯ");
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows PayMin and PayMax as captured in OnInitializedAsync, so later payment changes do
        /// not alter the displayed range.
        /// </summary>
        private void RenderHeaderInfo(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PaySumRangeDisplay>(29);
            builder.AddComponentParameter(30, "PayMax", (decimal?)PayMax);
            builder.AddComponentParameter(31, "PayMin", (decimal?)PayMin);
            builder.CloseComponent();
        }

        /// <summary>
        /// The money input and NumberKeyboard share InputMediator, which is how keypad presses
        /// reach the input. MaxChars caps entry at 7 characters, and the captured reference is what
        /// OnMoneyInputChanged uses to clear the input.
        /// </summary>
        private void RenderLeftSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "service-page-left-section");
            builder.AddAttribute(38, CssScope);

            builder.OpenComponent<UserMoneyInput>(39);
            builder.AddComponentParameter(40, "InputMediator", InputMediator);
            builder.AddComponentParameter(41, "MoneyInputChanged", EventCallback.Factory.Create<decimal>(this, OnMoneyInputChanged));
            builder.AddComponentParameter(42, "MaxChars", (int?)7);
            builder.AddComponentParameter(43, "CssClass", "");
            builder.AddComponentReferenceCapture(44, component => InputMoneyInput = (UserMoneyInput)component);
            builder.CloseComponent();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "service-page-left-section-under-input width-660");
            builder.AddAttribute(48, CssScope);

            // These figures are read from Payment at render time; with no amount, the sum shows as
            // 0.
            builder.OpenComponent<PageSumDetailsDispalyer>(49);
            builder.AddComponentParameter(50, "Sum", Payment.UserMoneyInput.GetValueOrDefault());
            builder.AddComponentParameter(51, "CommissionSum", Payment.CommissionByPaySum);
            builder.AddComponentParameter(52, "TotalSum", Payment.PaySumWithCommission);
            builder.CloseComponent();

            builder.OpenComponent<CommissionDisplayer>(54);
            builder.AddComponentParameter(55, "Payment", Payment);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// UseDot lets the keypad enter a decimal point. The authorization hint appears only when
        /// the client can be verified and shows the range from ServiceData.PayMax to
        /// PayMaxVerified.
        /// </summary>
        private void RenderRightSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "service-page-right-section");
            builder.AddAttribute(59, CssScope);

            builder.OpenComponent<NumberKeyboard>(60);
            builder.AddComponentParameter(61, "InputMediator", InputMediator);
            builder.AddComponentParameter(62, "UseDot", true);
            builder.CloseComponent();

            if (ClienveldeNixsContext.CanBeVerified)
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "testimonial-primary-5-next-image testimonial-next-step");
                builder.AddAttribute(65, CssScope);

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "next-step-message");
                builder.AddAttribute(68, CssScope);

                builder.OpenComponent<Translate>(69);
                builder.AddComponentParameter(70, "Uid", 2347);
                builder.AddComponentParameter(71, "DefaultValue", "Щоб сплатити");
                builder.CloseComponent();

                builder.OpenComponent<Translate>(73);
                builder.AddComponentParameter(74, "Uid", 2547);
                builder.AddComponentParameter(75, "DefaultValue", "від {0:C0}₴");
                builder.AddComponentParameter(76, "FormatParam", Payment.ServiceData.PayMax);
                builder.AddComponentParameter(77, "CssClass", "amount-testimonial-color");
                builder.CloseComponent();

                builder.OpenComponent<Translate>(79);
                builder.AddComponentParameter(80, "Uid", 2548);
                builder.AddComponentParameter(81, "DefaultValue", "до {0:C0}₴");
                builder.AddComponentParameter(82, "FormatParam", Payment.ServiceData.PayMaxVerified);
                builder.AddComponentParameter(83, "CssClass", "amount-testimonial-color");
                builder.CloseComponent();

                builder.OpenComponent<Translate>(85);
                builder.AddComponentParameter(86, "Uid", 2349);
                builder.AddComponentParameter(87, "DefaultValue", "потрібно буде пройти авторизацію");
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

    }
}
