/*
 * Renders a wide, accented call-to-action button for starting identity verification, with
 * MainButton wrapped in a scoped div. Its content is a fixed sequence: a translated headline, two
 * logo icons, a second translated prompt and an arrow. Its disabled state comes from IsDisabled,
 * supplied by VerificationButton, rather than from the plain Disabled parameter. OnClickAction,
 * Command and DisabledChanged are forwarded unchanged.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class StartVerificationLongButton : VerificationButton
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "b-1u9h4i5txj");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.MainButton>(2);
            __builder.AddComponentParameter(3, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            // CssHelper.Combine places the caller's CssClass after the fixed base, accent and
            // truncate classes.
            __builder.AddComponentParameter(4, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("btn-base btn-accent-1 truncate verification-long-btn", CssClass)));
            // IsDisabled is used here instead of Disabled, so whether this button is disabled
            // depends on IsDisabled as VerificationButton defines it, not on the Disabled
            // parameter alone.
            __builder.AddComponentParameter(5, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(IsDisabled));
            __builder.AddComponentParameter(6, "DisabledChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<bool>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, DisabledChanged)));
            __builder.AddComponentParameter(7, "Command", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Galdelin.Kiosk.Controls.Commands.IButtonCommand>(Command));
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) =>
            {
                // The headline and the prompt are separate Translate components, each with its own
                // Uid and DefaultValue, so they can be worded independently. The two logo icons
                // are placed between them.
                __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(9);
                __builder2.AddComponentParameter(10, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2275));
                __builder2.AddComponentParameter(11, "DefaultValue", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("ЗБІЛЬШИТИ СУМУ ПЛАТЕЖУ"));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(12, "\n        <div class=\"icon-img diia-logo-image\" b-1u9h4i5txj></div>\n        <div class=\"icon-img ubki-logo-image\" b-1u9h4i5txj></div>\n        ");
                __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(13);
                __builder2.AddComponentParameter(14, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2276));
                __builder2.AddComponentParameter(15, "DefaultValue", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("ТИСНИ ТУТ"));
                __builder2.CloseComponent();
                // The arrow div comes last so that it follows both texts inside the button.
                __builder2.AddMarkupContent(16, "\n        <div class=\"verification-btn-arrow\" b-1u9h4i5txj></div>");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
