/*
 * Renders a payment page whose fields come from a parameter list, and gates the Next button on
 * both agreement and field completeness. ParameterSource is resolved lazily on first read: first
 * from a selected template's parameters, then from JSON kept in the payment variables, and finally
 * from JSON in the service settings. The template container and the agreement panel report changes
 * back through two-way callbacks that update IsComplete and IsAgreed. On Next, an amount page may
 * be shown first, and requisites validation runs either from its callback or directly.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PaymentTemplate.TemplateContainer;
using Galdelin.Kiosk.App.BlazorApp.Components.Panels.Agreement;
using Galdelin.Kiosk.CommonExtentions;
using Interfaces;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PaymentTemplate
{
    [Microsoft.AspNetCore.Components.Route("/PaymentTemplate/UserEnter")]
    [Microsoft.AspNetCore.Components.Layout(typeof(ServicePageLayout))]

    public class PaymentTemplatePage : InputPage
    {
        /// <summary>
        /// Added as a bare attribute to the wrapper divs and the logo markup, so styles keyed to
        /// this exact value reach this page's elements.
        /// </summary>
        private const string ScopeAttribute = "b-xs16jjdq6x";

        /// <summary>
        /// Cache for ParameterSource; it stays null until the first read, or until the setter
        /// assigns it.
        /// </summary>
        private IList<PaymentTemplateParams>? _parameterSource;

        protected override bool ShowPreInfoMessageBox { get => true; }
        /// <summary>
        /// Next is enabled only when both flags are true: agreed false or complete false keeps it
        /// disabled.
        /// </summary>
        protected override bool IsNextButtonDisabled { get => !IsAgreed || !IsComplete; }

        /// <summary>
        /// Written by the template container through IsCompleteChanged. Its value feeds
        /// IsNextButtonDisabled on the next render.
        /// </summary>
        public bool IsComplete { get; set; }
        public bool IsStaticTemplate { get; protected set; }

        public bool IsInDesignMode { get; }

        public IList<PaymentTemplateParams> ParameterSource
        {
            get
            {
                // Resolution runs only while the cache is null. If a source deserializes to null,
                // the cache stays null and every read tries again.
                if(_parameterSource == null && !IsInDesignMode)
                {
                    var selectedTemplate = ClienveldeNix.GetValueFor<Garvifen.BusinessObjects.Templates.PaymentTemplate>("selected_template");

                    if(selectedTemplate != null && selectedTemplate.TemplateParams != null)
                    {
                        // Copies the selected template's parameters into an array, so the page
                        // works on its own list rather than the template's collection.
                        _parameterSource = selectedTemplate.TemplateParams.ToArray();
                    }
                    else if(ClienveldeNix.HasNotNullVariable("payment_template"))
                    {
                        // Reached only when no selected template with parameters exists and the
                        // payment holds a non-null payment_template value, expected to be a JSON
                        // array of parameters.
                        var serialized = ClienveldeNix.GetValueFor<string>("payment_template");
                        _parameterSource = JsonConvert.DeserializeObject<PaymentTemplateParams[]>(serialized);
                    }
                    else
                    {
                        // Last fallback: the service setting Template, parsed from JSON in the
                        // same way.
                        var serialized = ServiceDictionary.GetValue<string>("Template");
                        _parameterSource = JsonConvert.DeserializeObject<PaymentTemplateParams[]>(serialized);
                    }
                }
                // The null-forgiving operator only silences the compiler. Callers can still
                // receive null when every source yields null.
                return _parameterSource!;
            }
            set => _parameterSource = value;
        }

        private async Task OnNext()
        {
            // RequiresAmount defaults to true when the setting is absent. For example, with the
            // setting missing and a price that is not fixed, the amount page is shown.
            if(ServiceDictionary.GetValue<bool>("RequiresAmount", true) && !ClienveldeNix.IsFixedPriceReal)
            {
                // OnNextInternal is passed as the callback, so validation runs only after the
                // amount step, not now.
                UIManager.LoadEnterAmountPage(null, OnNextInternal, null, false, true);
            }
            else
            {
                await OnNextInternal();
            }
        }

        private async Task OnNextInternal()
        {
            // Validation is started here; its outcome is handled by RequisitesValidator, not by
            // this page.
            RequisitesValidator.BeginValidate();
        }

        private async Task OnBack()
        {
            // HasVariable is checked, not HasNotNullVariable, so even a null payment_template
            // entry takes this branch.
            if(ClienveldeNix.HasVariable("payment_template"))
            {
                // Removed before navigating, so a later ParameterSource resolution falls through
                // to the selected template or the service settings.
                ClienveldeNix.Remove("payment_template");
                UIManager.NavigateBack();
            }
            else
            {
                UIManager.ReturnFromService();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals and unique across the whole tree, including the
            // nested fragments, so Blazor's diffing can match elements between renders.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionId", ServicePageLayout.FooterButtonsSection);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<BackButton>(3);
                footer.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
                footer.CloseComponent();
                footer.AddMarkupContent(5, "\n    ");
                footer.OpenComponent<HomeButton>(6);
                footer.CloseComponent();
                footer.AddMarkupContent(7, "\n    ");
                footer.OpenComponent<OfferButton>(8);
                footer.CloseComponent();
                footer.AddMarkupContent(9, "\n    ");
                footer.OpenComponent<NextButton>(10);
                // Evaluated at render time. The button updates only when the page re-renders after
                // IsAgreed or IsComplete changes.
                footer.AddComponentParameter(11, "Disabled", IsNextButtonDisabled);
                footer.AddComponentParameter(12, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\n\n");

            builder.OpenComponent<SectionContent>(14);
            builder.AddComponentParameter(15, "SectionId", ServiceHeader.HeaderServiceLogoSection);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(logo =>
            {
                logo.AddMarkupContent(17, "<div class=\"header-logo-image iban-service-image\" " + ScopeAttribute + "></div>");
            }));
            builder.CloseComponent();

            // IsStaticTemplate chooses between a header plus sub-header pair and a single header.
            // Each branch uses its own sequence numbers, so both can coexist in the diff history.
            if(IsStaticTemplate)
            {
                builder.OpenComponent<SectionContent>(18);
                builder.AddComponentParameter(19, "SectionId", ServiceHeader.HeaderTextBlockSection);
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<Translate>(21);
                    // Translate receives a translation Uid and a DefaultValue; the same pattern
                    // repeats for every header text.
                    header.AddComponentParameter(22, "Uid", 2316);
                    header.AddComponentParameter(23, "DefaultValue", "ЗАПОВНІТЬ РЕКВІЗИТИ");
                    header.CloseComponent();
                }));
                builder.CloseComponent();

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
            }
            else
            {
                builder.OpenComponent<SectionContent>(30);
                builder.AddComponentParameter(31, "SectionId", ServiceHeader.HeaderTextBlockSection);
                builder.AddAttribute(32, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<Translate>(33);
                    header.AddComponentParameter(34, "Uid", 2799);
                    header.AddComponentParameter(35, "DefaultValue", "ЗАПОВНІТЬ НЕОБХІДНІ ПОЛЯ");
                    header.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "service-page-content-wrapper max-heigth-690");
            builder.AddAttribute(38, ScopeAttribute);

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "stack-panel-vertical column-block");
            builder.AddAttribute(41, ScopeAttribute);
            // The parameter list is passed by reference from the cached getter, so the container
            // and the page share one list.
            builder.OpenComponent<PaymentTemplateContainer>(42);
            builder.AddComponentParameter(43, "ParameterSource", ParameterSource);
            builder.AddComponentParameter(44, "IsComplete", IsComplete);
            // Created with this page as the receiver. The container's completeness report becomes
            // the page's IsComplete.
            builder.AddComponentParameter(45, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, value =>
            {
                IsComplete = value;
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(46, "\n    ");
            builder.OpenComponent<AgreementSmall>(47);
            builder.AddComponentParameter(48, "CssClass", "big-panel");
            builder.AddComponentParameter(49, "IsAgreed", IsAgreed);
            // Mirrors the IsComplete binding: agreement toggles in the panel set IsAgreed, which
            // is the other input to the Next button state.
            builder.AddComponentParameter(50, "IsAgreedChanged", EventCallback.Factory.Create<bool>(this, value =>
            {
                IsAgreed = value;
            }));
            builder.CloseComponent();

            // Closes the outer content wrapper opened first, which holds both the field column and
            // the agreement panel.
            builder.CloseElement();
        }
    }
}
