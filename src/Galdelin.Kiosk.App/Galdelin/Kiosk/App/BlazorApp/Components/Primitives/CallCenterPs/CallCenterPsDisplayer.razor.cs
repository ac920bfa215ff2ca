/*
 * Renders the call-center phone list as one row per phone entry: operator logo, a translated
 * country prefix, the operator code in bold, then the number. The entries come from ItemsSource of
 * the inherited CallCenterDisplayer; this class only replaces the markup. With a null source, just
 * the outer call-center div is rendered. An empty source gives an empty inner column.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CallCenter;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CallCenterPs
{
    public class CallCenterPsDisplayer : CallCenterDisplayer
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "call-center");
            __builder.AddAttribute(2, "b-5ulvvw2ihn");
            if (ItemsSource != null)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "stack-panel-vertical phone-row-container");
                __builder.AddAttribute(5, "b-5ulvvw2ihn");
                // Every row reuses the same sequence numbers and carries no key, so on re-render
                // Blazor matches rows by their position in the list.
                foreach (var phoneNumber in ItemsSource)
                {
                    __builder.OpenElement(6, "div");
                    __builder.AddAttribute(7, "class", "stack-panel-horizontal phone-row");
                    __builder.AddAttribute(8, "b-5ulvvw2ihn");
                    __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Primitives.MobilleOperatorLogo.MobilleOperatorLogoDisplayer>(9);
                    // The full operator code selects the logo, while the short formatted code is
                    // what the text shows.
                    __builder.AddComponentParameter(10, "OperatorCode", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(phoneNumber.OperatorCode));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(11, "\n                    ");
                    __builder.OpenElement(12, "div");
                    __builder.AddAttribute(13, "b-5ulvvw2ihn");
                    __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(14);
                    // The prefix is a translated string with uid 25680, so its shown text can
                    // differ from the default given here.
                    __builder.AddComponentParameter(15, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(25680));
                    __builder.AddComponentParameter(16, "DefaultValue", "+380");
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(17, "\n                        ");
                    __builder.OpenElement(18, "span");
                    __builder.AddAttribute(19, "class", "bold operator");
                    __builder.AddAttribute(20, "b-5ulvvw2ihn");
                    __builder.AddContent(21, phoneNumber.OperatorCodeShortFormated);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(22, "\n                        ");
                    __builder.OpenElement(23, "span");
                    __builder.AddAttribute(24, "class", "phone");
                    __builder.AddAttribute(25, "b-5ulvvw2ihn");
                    // PhoneNumber is printed as is, after the operator code, with no formatting
                    // applied here.
                    __builder.AddContent(26, phoneNumber.PhoneNumber);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
