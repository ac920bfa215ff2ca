/*
 * Drives the kiosk step where the customer enters a recipient account or tax code on an on-screen
 * number pad. On first render it prefills the input from the stored payment: the saved account
 * without its two-letter prefix, or else the saved tax code. If an auto-advance flag is consumed
 * and the prefill is complete, it goes straight on through OnNext. OnNext turns a 27-digit entry
 * into a UA account and validates it, then asks the payments API for templates on a background
 * task; a non-null result opens the template picker instead of moving on. Otherwise the entry is
 * stored under iban or dest_okpo, earlier recipient and payer fields are wiped when the entry
 * changed, and the next page loads.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Iban;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Ad;
using Utilities;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.BNK;

[Layout(typeof(ServicePageLayout))]
[Microsoft.AspNetCore.Components.Route("/BNK/UserEnter")]
public class UserEnter : PageBase
{
    [Inject]
    public IInputMediator InputMediator { get; set; }

    [Inject]
    public INetworkDeviceManager NetworkDeviceManager { get; set; }

    [Inject]
    public IPaymentsApiClient PaymentsApiClient { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null until the first render has
    /// finished; OnAfterRenderAsync and OnNext read it only after that.
    /// </summary>
    protected RegexInput Input { get; set; }

    /// <summary>
    /// Updated by the input's IsCompleteChanged callback; true only while the text matches the
    /// complete mask, and that alone enables the Next button.
    /// </summary>
    public bool InputComplete { get; set; }
    protected override bool IsNextButtonDisabled => !InputComplete;
    protected override bool ShowPreInfoMessageBox => true;

    /// <summary>
    /// Автоматична перевірка та підставляння міток для інпута
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Drops the first two characters, the country prefix, so a stored 29-character account
            // fits the 27-digit field; a missing value stays null.
            var iban = ClienveldeNix.GetValueFor<string>("iban") is { Length: >= 2 } storedIban ? storedIban[2..] : null;
            var okpo = (ClienveldeNix.GetValueFor<string>("dest_okpo") ?? string.Empty).ToString();

            // The Any test finds a non-digit only if it equals the first character, so this passes
            // exactly when the first character is a digit: '3052...' is prefilled, 'AB12' is not.
            // The account is preferred over the tax code when both qualify.
            if (!string.IsNullOrEmpty(iban) && !iban.Any(x => !char.IsDigit(x) && x == iban?.FirstOrDefault()))
            {
                await Input.SetContent(iban!);
            }
            else if (!string.IsNullOrEmpty(okpo) && !okpo.Any(x => !char.IsDigit(x) && x == okpo?.FirstOrDefault()))
            {
                await Input.SetContent(okpo);
            }
        }

        // Автоперевірка IBAN — автоматичний перехід далі якщо IBAN введено правильно.
        var autoNext = firstRender && CombinatedCreditCard.CombinedPageAutoNext.Consume(GlobalVariables);
        if (autoNext)
        {
            if (Input?.IsComplete ?? false)
            {
                // Set before the base call below so the base render handling already sees that
                // this page is to be skipped.
                NeedSkipThisPage = true;
            }
        }

        await base.OnAfterRenderAsync(firstRender);

        if (autoNext)
        {
            if (Input?.IsComplete ?? false)
            {
                Logger.LogInformation("Автоперехід далі з комбінованої сторінки: IBAN введено правильно.");
                // Takes the same path as pressing Next, so account validation and the template
                // lookup still apply to the prefilled value.
                await OnNext();
            }
            else
            {
                // The prefill was missing or incomplete, so the dialog window is closed and the
                // page stays for manual entry.
                UIManager.CloseDialogWindow(true);
            }
        }
    }

    private async Task OnNext()
    {
        UIManager.ShowValidationWindow();
        var data = Input.Text;

        if (!string.IsNullOrEmpty(data))
        {
            // Only a 27-digit entry is treated as an account: adding 'UA' gives 29 characters, and
            // that length later routes it to the iban field. Tax codes of 8 to 10 digits skip this
            // check.
            if (data is { Length: 27 })
            {
                data = "UA" + data;
                if (!AccountsValidator.ValidateBankAccount(data))
                {
                    // Invalid account: message 2411 is shown and the method stops, so nothing is
                    // stored and no page is loaded.
                    UIManager.ShowInfoMessageBox(2411, 7);
                    return;
                }
            }
        }

        // Перевірка на шаблони платежів.
        _ = Task.Run(async () =>
        {
            // OnNext returns once this work is queued; the lookup, storing and navigation run on a
            // thread-pool thread and the click handler does not await them.
            try
            {
                // The lookup uses the payment id and the entry, which is already UA-prefixed if it
                // was an account.
                var paymentTemplates = await PaymentsApiClient.GeveldeNixTemplateAsync(ClienveldeNix.PaymentId, data!);
                // A non-null result opens the picker with the entry and 30000 and ends the flow
                // here, leaving the entry unstored and the page unchanged.
                if (paymentTemplates != null)
                {
                    UIManager.ShowSelecveldeNixTemplatePopup(paymentTemplates, data!, 30000);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Не вдалося завантажити шаблони платежів");

                // A failed lookup while connected is only logged, and the flow falls through to
                // store the entry; only a lost connection shows message 1912 and stops.
                if (!NetworkDeviceManager.IsConnected)
                {
                    UIManager.ShowInfoMessageBox(1912, 20);
                    return;
                }
            }

            // 29 characters means the UA-prefixed account built above; any other length, such as
            // an 8 or 10 digit code, is stored as dest_okpo.
            if (data!.Length == 29)
            {
                var iban = ClienveldeNix.GetValueFor<string>("iban");
                // Recipient and payer fields are wiped only when the value differs from the saved
                // one, so entering the same account again keeps details filled earlier.
                if (iban != data)
                {
                    ClearUserVariables();
                }

                // Written after the clear, which also empties iban, so the new value is what
                // remains.
                ClienveldeNix.UpdateUserInput("iban", data);
            }
            else
            {
                var okpo = ClienveldeNix.GetValueFor<string>("dest_okpo");
                if (okpo != data)
                {
                    ClearUserVariables();
                }

                ClienveldeNix.UpdateUserInput("dest_okpo", data);
            }

            // Reached only when no picker opened and no error message stopped the flow.
            UIManager.LoadPage("BNK/IbanEnterPage");
        });
    }

    /// <summary>
    /// Empties every recipient and payer field this flow keeps, both iban and dest_okpo included,
    /// so details of a previous recipient cannot carry over to a new one.
    /// </summary>
    private void ClearUserVariables()
    {
        ClienveldeNix.UpdateUserInput("iban", string.Empty);
        ClienveldeNix.UpdateUserInput("dest_name", string.Empty);
        ClienveldeNix.UpdateUserInput("tran_dest", string.Empty);
        ClienveldeNix.UpdateUserInput("dest_okpo", string.Empty);
        ClienveldeNix.UpdateUserInput("payer_name", string.Empty);
        ClienveldeNix.UpdateUserInput("payer_inn", string.Empty);
        ClienveldeNix.UpdateUserInput("tel_number", string.Empty);
    }

    /// <summary>
    /// Render tree built by hand: sequence numbers are fixed constants so Blazor's diffing can
    /// match frames between renders, and they must stay unique and unchanged in order. The
    /// b-hch5x55bqr attribute ties elements to the component's scoped CSS.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Fills the layout's footer section with Back, Home and Next; Next takes its disabled
        // state from IsNextButtonDisabled and calls OnNext on click.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<BackButton>(3);
            footer.CloseComponent();
            footer.AddMarkupContent(4, "\n    ");
            footer.OpenComponent<HomeButton>(5);
            footer.CloseComponent();
            footer.AddMarkupContent(6, "\n    ");
            footer.OpenComponent<NextButton>(7);
            footer.AddComponentParameter(8, "Disabled", IsNextButtonDisabled);
            footer.AddComponentParameter(9, "CssClass", "margin-left-btn-320");
            footer.AddComponentParameter(10, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n\n");

        builder.OpenComponent<SectionContent>(12);
        builder.AddComponentParameter(13, "SectionId", ServiceHeader.HeaderServiceLogoSection);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(logo =>
        {
            logo.AddMarkupContent(15, "<div class=\"header-logo-image iban-service-image\" b-hch5x55bqr></div>");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n\n");

        builder.OpenComponent<SectionContent>(17);
        builder.AddComponentParameter(18, "SectionId", ServiceHeader.HeaderTextBlockSection);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<Translate>(20);
            header.AddComponentParameter(21, "Uid", 3059);
            header.AddComponentParameter(22, "DefaultValue", "ВВЕДІТЬ РАХУНОК IBAN / ЄДРПОУ");
            header.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(23, "\n\n");

        builder.OpenComponent<SectionContent>(24);
        builder.AddComponentParameter(25, "SectionId", ServiceHeader.SubHeaderTextBlockSection);
        builder.AddAttribute(26, "ChildContent", (RenderFragment)(subHeader =>
        {
            subHeader.OpenComponent<Translate>(27);
            subHeader.AddComponentParameter(28, "Uid", 2314);
            subHeader.AddComponentParameter(29, "DefaultValue", "Платіжне доручення");
            subHeader.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\n\n\n");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "service-page-content-wrapper max-heigth-690");
        builder.AddAttribute(33, "b-hch5x55bqr");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "service-page-left-section");
        builder.AddAttribute(36, "b-hch5x55bqr");

        // Accepts digits only, at most 27 while typing. It counts as complete at 8, 9 or 10 digits
        // or at exactly 27 digits, as CompleteMask reads.
        builder.OpenComponent<IbanInput>(37);
        builder.AddComponentParameter(38, "FullMask", InputParamData?.FullMask);
        builder.AddComponentParameter(39, "CompleteMask", "^\\d{8,10}$|^\\d{27}$");
        builder.AddComponentParameter(40, "ProcessMask", "^\\d{0,27}$");
        builder.AddComponentParameter(41, "MaxChars", (int?)27);
        builder.AddComponentParameter(42, "DisplayPattern", "***************************");
        builder.AddComponentParameter(43, "InputMediator", InputMediator);
        builder.AddComponentParameter(44, "EnableHorizontalAutoscroll", false);
        builder.AddComponentParameter(45, "ContainerClass", "width-660 ");
        builder.AddComponentParameter(46, "CssClass", "min-height-100");
        builder.AddComponentParameter(47, "IsComplete", InputComplete);
        // Two-way binding: the input pushes its completeness here, and the re-render enables or
        // disables Next in the footer.
        builder.AddComponentParameter(48, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, (bool value) => InputComplete = value));
        // Stores the rendered IbanInput in Input; it is available only after this render
        // completes.
        builder.AddComponentReferenceCapture(49, value => Input = (IbanInput)value);
        builder.CloseComponent();
        builder.AddMarkupContent(50, "\n\n        ");

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "service-page-left-section-under-input width-660");
        builder.AddAttribute(53, "b-hch5x55bqr");

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "service-page-left-section-under-input-text");
        builder.AddAttribute(56, "b-hch5x55bqr");

        builder.OpenElement(57, "p");
        builder.AddAttribute(58, "b-hch5x55bqr");
        builder.OpenComponent<Translate>(59);
        builder.AddComponentParameter(60, "Uid", 2313);
        builder.AddComponentParameter(61, "DefaultValue", "IBAN - введіть цифровий код рахунку без UA");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(62, "\n                ");

        builder.OpenElement(63, "p");
        builder.AddAttribute(64, "class", "or-desc");
        builder.AddAttribute(65, "b-hch5x55bqr");
        builder.OpenComponent<Translate>(66);
        builder.AddComponentParameter(67, "Uid", 2402);
        builder.AddComponentParameter(68, "DefaultValue", "або");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(69, "\n                ");

        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "sub-iban-desc");
        builder.AddAttribute(72, "b-hch5x55bqr");

        builder.OpenElement(73, "p");
        builder.AddAttribute(74, "b-hch5x55bqr");
        builder.OpenComponent<Translate>(75);
        builder.AddComponentParameter(76, "Uid", 2403);
        builder.AddComponentParameter(77, "DefaultValue", "ЄДРПОУ(ІПН):");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(78, "\n                    ");

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "normal");
        builder.AddAttribute(81, "b-hch5x55bqr");

        builder.OpenElement(82, "p");
        builder.AddAttribute(83, "b-hch5x55bqr");
        builder.OpenComponent<Translate>(84);
        builder.AddComponentParameter(85, "Uid", 2404);
        builder.AddComponentParameter(86, "DefaultValue", "• Для Юридичних осіб - 8 цифр");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(87, "\n                        ");

        builder.OpenElement(88, "p");
        builder.AddAttribute(89, "b-hch5x55bqr");
        builder.OpenComponent<Translate>(90);
        builder.AddComponentParameter(91, "Uid", 2405);
        builder.AddComponentParameter(92, "DefaultValue", "• Для Фізичних осіб - 10 цифр");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(93, "\n            ");

        // Ad banner for this page's placement, shown under the hints.
        builder.OpenComponent<AdBanner>(94);
        builder.AddComponentParameter(95, "Place", AdPlace.BnkUserEnter);
        builder.AddComponentParameter(96, "IsActionEnabled", true);
        builder.AddComponentParameter(97, "CssClass", "ad-banner-bottom");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(98, "\n    ");

        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "service-page-right-section");
        builder.AddAttribute(101, "b-hch5x55bqr");
        // Shares InputMediator with the input so that key presses on the on-screen pad reach it.
        builder.OpenComponent<NumberKeyboard>(102);
        builder.AddComponentParameter(103, "InputMediator", InputMediator);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
