/*
 * Builds the fixed summary page shown after a payment is cancelled. Three SectionContent blocks
 * fill the PaymentSummaryPageLayout's header icon, footer buttons and header text sections. The
 * body is a two-column wrapper: the receipt on the left and a translated banner on the right. The
 * page has no fields, injected services or handlers, so what the receipt shows depends only on
 * ReceiptDisplayer.
 */
using Microsoft.AspNetCore.Components;

using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Receipt;

using System;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.RefundSummary
{
    /// <summary>
    /// The SectionContent blocks below only appear if this layout hosts outlets for the same
    /// section ids. Swapping the layout therefore needs one that exposes HeaderIconSection,
    /// FooterButtonsSection and HeaderTextBlockSection.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.Layout(typeof(PaymentSummaryPageLayout))]
    [Route("/InfoPages/Refund/RefundSummary")]
    public class RefundSummaryPage : PageBase
    {
        /// <summary>
        /// The integer passed to each builder call is the sequence number the renderer uses to diff
        /// frames. Sequence numbers must stay unique and ascending within this method, so new
        /// elements need fresh numbers in order.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Fills the layout's header icon slot with an empty div whose icon comes entirely from
            // its CSS class.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Sections.SectionContent>(0);
            // The section id is the static object exposed by the layout, and content is matched to
            // an outlet by that object. TypeCheck<object> only fixes the parameter's static type.
            __builder.AddComponentParameter(1, "SectionId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(global::Galdelin.Kiosk.App.BlazorApp.Components.Layout.PaymentSummaryPageLayout.HeaderIconSection));
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddMarkupContent(3, "<div class=\"refund-white-icon-image\" b-39dcnv5cfr></div>");
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\n\n");

            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Sections.SectionContent>(5);
            __builder.AddComponentParameter(6, "SectionId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(global::Galdelin.Kiosk.App.BlazorApp.Components.Layout.PaymentSummaryPageLayout.FooterButtonsSection));
            __builder.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                // HomeButton receives no parameters and is the page's only button.
                __builder2.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.Buttons.HomeButton>(8);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\n\n");

            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Sections.SectionContent>(10);
            __builder.AddComponentParameter(11, "SectionId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(global::Galdelin.Kiosk.App.BlazorApp.Components.Layout.PaymentSummaryPageLayout.HeaderTextBlockSection));
            __builder.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                // Translate receives a numeric Uid plus a DefaultValue text, here the Ukrainian
                // for "payment operation cancelled".
                __builder2.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(13);
                __builder2.AddComponentParameter(14, "Uid", 2956);
                __builder2.AddComponentParameter(15, "DefaultValue", "ПЛАТІЖНУ ОПЕРАЦІЮ АНУЛЬОВАНО");
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(16, "\n\n");

            // Unlike the blocks above, the wrapper is not sent to a section, so it renders
            // wherever the layout places its body.
            __builder.OpenElement(17, "div");
            __builder.AddAttribute(18, "class", "service-page-content-wrapper");
            __builder.AddAttribute(19, "b-39dcnv5cfr");

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "service-page-left-section");
            __builder.AddAttribute(22, "b-39dcnv5cfr");
            // ReceiptDisplayer is given no parameters, so this page does not tell it which receipt
            // to display.
            __builder.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Receipt.ReceiptDisplayer>(23);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(24, "\n    ");

            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "service-page-right-section");
            __builder.AddAttribute(27, "b-39dcnv5cfr");

            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "save-forest-banner green-ua-470х540");
            __builder.AddAttribute(30, "b-39dcnv5cfr");
            // Only this Translate passes a CssClass, which styles the banner heading differently
            // from the rows below.
            __builder.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(31);
            __builder.AddComponentParameter(32, "Uid", 2385);
            __builder.AddComponentParameter(33, "DefaultValue", "ЗБЕРЕЖІТЬ ЛІС!");
            __builder.AddComponentParameter(34, "CssClass", "save-forest-banner-header");
            __builder.CloseComponent();
            __builder.AddMarkupContent(35, "\n            ");

            // Holds three row-data entries, each an icon div followed by a translated line. The
            // displayed order uses Uids 2386, 2388, 2387, not ascending Uid order.
            __builder.OpenElement(36, "div");
            __builder.AddAttribute(37, "class", "items");
            __builder.AddAttribute(38, "b-39dcnv5cfr");

            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "row-data");
            __builder.AddAttribute(41, "b-39dcnv5cfr");
            __builder.AddMarkupContent(42, "<div class=\"arrow-right-receipt\" b-39dcnv5cfr></div>\n                    ");
            __builder.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(43);
            __builder.AddComponentParameter(44, "Uid", 2386);
            __builder.AddComponentParameter(45, "DefaultValue", "Не друкуйте чек");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\n                ");

            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "row-data");
            __builder.AddAttribute(49, "b-39dcnv5cfr");
            __builder.AddMarkupContent(50, "<div class=\"letter-icon\" b-39dcnv5cfr></div>\n                    ");
            __builder.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(51);
            __builder.AddComponentParameter(52, "Uid", 2388);
            __builder.AddComponentParameter(53, "DefaultValue", "Відправте чек на email");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\n                ");

            __builder.OpenElement(55, "div");
            __builder.AddAttribute(56, "class", "row-data");
            __builder.AddAttribute(57, "b-39dcnv5cfr");
            __builder.AddMarkupContent(58, "<div class=\"log-in_normal\" b-39dcnv5cfr></div>\n                    ");
            __builder.OpenComponent<global::Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(59);
            __builder.AddComponentParameter(60, "Uid", 2387);
            __builder.AddComponentParameter(61, "DefaultValue", "Усі чеки збережено в особистому кабінеті");
            __builder.CloseComponent();
            __builder.CloseElement();

            // These four closes end, in order, the items list, the banner, the right section and
            // the outer wrapper. Each must pair with an OpenElement above, or the rendered tree
            // nests wrongly.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
