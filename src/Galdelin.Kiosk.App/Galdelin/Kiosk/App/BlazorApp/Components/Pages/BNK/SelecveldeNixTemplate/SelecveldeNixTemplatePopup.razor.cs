/*
 * Shows the saved payment templates found for a search and writes the chosen template's details
 * into the current payment before moving on to IBAN entry. On init it sets a warning flag by
 * comparing how many templates came back with the total the search reports. The render tree fills
 * named sections of the popup layout and keeps a reference to the template displayer. Picking a
 * template, pressing Next (which takes the first template) or choosing manual entry all write into
 * the same current payment through its UpdateUserInput, then load "BNK/IbanEnterPage". Back only
 * closes the dialog and leaves the payment as it was.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.PaymentTemplate;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.BNK.SelecveldeNixTemplate
{
    public class SelecveldeNixTemplatePopup : PopupBase<SelecveldeNixTemplateModel>
    {
        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; }

        /// <summary>
        /// Read from the context on every access, so each handler writes to whatever payment is
        /// current at that moment.
        /// </summary>
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        public bool IsNextButtonDisabled { get; set; }

        public bool ShowMessageTooManyTemplates { get; set; }

        /// <summary>
        /// Set by the component reference capture during rendering, so it is null until the first
        /// render has run.
        /// </summary>
        protected PaymentTemplateDisplayer PaymentTemplateDisplayer { get; set; }

        protected override Task OnInitializedAsync()
        {
            // If Model or its PaymentTemplates is null, the warning flag keeps its default of
            // false.
            if (Model?.PaymentTemplates != null)
            {
                var paymentTemplateInfo = Model.PaymentTemplates;
                int? count = Model.PaymentTemplates.PaymentTemplatesInfo?.Count();
                int rows = paymentTemplateInfo.Rows;

                // The flag is true when fewer templates were returned than Rows reports. For
                // example, 30 returned with Rows at 45 gives true, and 45 with 45 gives false. If
                // PaymentTemplatesInfo is null, count is null and the lifted comparison gives
                // false.
                ShowMessageTooManyTemplates = count < rows;
            }

            return base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The tree is built by hand, so every sequence number must be a constant that is
            // unique and increasing in source order. Blazor's diffing matches frames by these
            // numbers, so new frames need new numbers rather than reused ones.
            builder.OpenComponent<PopupServicePageLayout>(0);
            builder.AddComponentParameter(1, "ShowCloseButton", false);
            // Each SectionContent below puts its content into a named section of
            // PopupServicePageLayout or PopupServiceHeader instead of rendering it in place.
            builder.AddComponentParameter(2, "Body", (RenderFragment)(body =>
            {
                body.OpenComponent<SectionContent>(3);
                body.AddComponentParameter(4, "SectionId", PopupServicePageLayout.FooterButtonsSection);
                body.AddComponentParameter(5, "ChildContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<BackButton>(6);
                    footer.AddComponentParameter(7, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
                    footer.CloseComponent();

                    footer.OpenComponent<NextButton>(8);
                    // The value is read when the tree is built, so a change only reaches the
                    // button after a re-render.
                    footer.AddComponentParameter(9, "Disabled", IsNextButtonDisabled);
                    footer.AddComponentParameter(10, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                    footer.CloseComponent();
                }));
                body.CloseComponent();

                body.OpenComponent<SectionContent>(11);
                body.AddComponentParameter(12, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
                body.AddComponentParameter(13, "ChildContent", (RenderFragment)(icon =>
                {
                    icon.AddMarkupContent(14, "<div class=\"header-logo-image iban-search-service-image\"></div>");
                }));
                body.CloseComponent();

                body.OpenComponent<SectionContent>(15);
                body.AddComponentParameter(16, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
                body.AddComponentParameter(17, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<Translate>(18);
                    header.AddComponentParameter(19, "Uid", 2409);
                    // DefaultValue is the fallback text that Translate uses for the given Uid.
                    header.AddComponentParameter(20, "DefaultValue", "ПОШУК РЕКВІЗИТІВ");
                    header.CloseComponent();
                }));
                body.CloseComponent();

                body.OpenComponent<SectionContent>(21);
                body.AddComponentParameter(22, "SectionId", PopupServiceHeader.SubHeaderTextBlockSection);
                body.AddComponentParameter(23, "ChildContent", (RenderFragment)(subHeader =>
                {
                    // The search text from the model is shown as the sub-header. The same value is
                    // passed to the displayer and used by manual entry.
                    subHeader.AddContent(24, Model.DisplayDetails);
                }));
                body.CloseComponent();

                body.OpenComponent<SectionContent>(25);
                body.AddComponentParameter(26, "SectionId", PopupServicePageLayout.HeaderInfoBlockSection);
                body.AddComponentParameter(27, "ChildContent", (RenderFragment)(infoBlock =>
                {
                    infoBlock.OpenComponent<MainButton>(28);
                    infoBlock.AddComponentParameter(29, "CssClass", "font-size-28 btn-base btn-page-size btn-next-big-size btn-accent-0 header-search-iban-btn");
                    // The manual-entry button skips template selection and sends the raw search
                    // text to the payment.
                    infoBlock.AddComponentParameter(30, "OnClickAction", EventCallback.Factory.Create(this, OnExecuteEnterYoursel));
                    infoBlock.AddComponentParameter(31, "ChildContent", (RenderFragment)(buttonContent =>
                    {
                        buttonContent.OpenComponent<Translate>(32);
                        buttonContent.AddComponentParameter(33, "Uid", 2408);
                        buttonContent.AddComponentParameter(34, "DefaultValue", "ВВЕСТИ САМОСТІЙНО");
                        buttonContent.CloseComponent();
                    }));
                    infoBlock.CloseComponent();
                }));
                body.CloseComponent();

                body.OpenElement(35, "div");
                body.AddAttribute(36, "class", "stack-panel-horizontal patment-template-content-block");

                body.OpenElement(37, "div");
                body.AddAttribute(38, "class", "tempaltes");
                body.OpenComponent<PaymentTemplateDisplayer>(39);
                body.AddComponentParameter(40, "PaymentTemplates", Model.PaymentTemplates.PaymentTemplatesInfo);
                body.AddComponentParameter(41, "DisplayDetails", Model.DisplayDetails);
                body.AddComponentParameter(42, "OnSelect", EventCallback.Factory.Create<Dictionary<string, string>>(this, OnSelect));
                // The captured reference is what OnNext uses to read the displayer's First
                // template.
                body.AddComponentReferenceCapture(43, value => PaymentTemplateDisplayer = (PaymentTemplateDisplayer)value);
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(44, "div");
                body.AddAttribute(45, "class", "info-block");

                body.OpenElement(46, "div");
                body.AddAttribute(47, "class", "stack-panel-vertical");
                body.AddMarkupContent(48, "<div class=\"arrow-arrow-left-iban-green-img\"></div>");
                body.OpenComponent<Translate>(49);
                body.AddComponentParameter(50, "Uid", 2406);
                body.AddComponentParameter(51, "CssClass", "segoe-print");
                body.AddComponentParameter(52, "DefaultValue", "Натисніть, щоб продовжити оплату за обраними реквізитами");
                body.CloseComponent();
                body.CloseElement();

                // This block is the only one that renders conditionally. Its fixed sequence
                // numbers let the diff add or remove it without disturbing the frames around it.
                if (ShowMessageTooManyTemplates)
                {
                    body.OpenElement(53, "div");
                    body.AddAttribute(54, "class", "stack-panel-vertical eror-info-container");
                    body.AddMarkupContent(55, "<div class=\"message-box-error-icon error-icon\"></div>");
                    body.OpenComponent<Translate>(56);
                    body.AddComponentParameter(57, "Uid", 2437);
                    body.AddComponentParameter(58, "CssClass", "segoe-print print-error");
                    body.AddComponentParameter(59, "DefaultValue", "Знайдених запитів забагато. Відображено 30 перших запитів. Уточніть параметри пошуку.");
                    body.CloseComponent();
                    body.CloseElement();
                }

                body.CloseElement();
                body.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Closes the popup and leaves the current payment untouched.
        /// </summary>
        async Task OnClose()
        {
            UIManager.CloseDialogWindow();
        }

        /// <summary>
        /// If the displayer has no first template, nothing happens and the popup stays open.
        /// </summary>
        async Task OnNext()
        {
            var first = PaymentTemplateDisplayer.First;
            if (first != null)
            {
                await OnSelect(first.Details);
            }
        }

        /// <summary>
        /// Copies every key and value of the chosen template into the current payment's user input,
        /// then navigates. An empty dictionary writes nothing but still loads the IBAN page.
        /// </summary>
        async Task OnSelect(Dictionary<string, string> details)
        {
            foreach (var keyValue in details)
            {
                ClienveldeNix.UpdateUserInput(keyValue.Key, keyValue.Value);
            }

            UIManager.LoadPage("BNK/IbanEnterPage");
        }

        async Task OnExecuteEnterYoursel()
        {
            const int IbanCodeLength = 29;

            // The length decides which field receives the text. A string of exactly 29 characters
            // is stored as "iban", while anything else, such as "12345678", is stored as
            // "dest_okpo".
            if (Model.DisplayDetails.Length == IbanCodeLength)
            {
                ClienveldeNix.UpdateUserInput("iban", Model.DisplayDetails);
            }
            else
            {
                ClienveldeNix.UpdateUserInput("dest_okpo", Model.DisplayDetails);
            }

            UIManager.LoadPage("BNK/IbanEnterPage");
        }
    }
}
