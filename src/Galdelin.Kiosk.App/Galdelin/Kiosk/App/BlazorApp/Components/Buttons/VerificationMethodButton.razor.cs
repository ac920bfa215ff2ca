/*
 * Renders one selectable verification method as a MainButton whose content comes from MethodModel:
 * an optional image followed by a translated header in a horizontal row. OnClickAction, Disabled
 * and Command are passed through to MainButton unchanged.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class VerificationMethodButton : BaseButton
    {
        [Parameter]
        public VerificationMethodModel MethodModel { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "b-v335gtnn06");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.MainButton>(2);
            __builder.AddComponentParameter(3, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            // Plain string concatenation is used here rather than CssHelper.Combine, so a null
            // CssClass only leaves a trailing space in the class list.
            __builder.AddComponentParameter(4, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("btn-base btn-page-size verification-method btn-primaty-1 " + CssClass));
            __builder.AddComponentParameter(5, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
            __builder.AddComponentParameter(6, "Command", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Galdelin.Kiosk.Controls.Commands.IButtonCommand>(Command));
            __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(8, "div");
                __builder2.AddAttribute(9, "class", "stack-panel-horizontal btn-content");
                __builder2.AddAttribute(10, "b-v335gtnn06");
                // The image is rendered only when Content is present, with Content.Path as its
                // src. Without Content the header text stands alone in the row.
                if (MethodModel.Content != null)
                {
                    __builder2.OpenElement(11, "img");
                    __builder2.AddAttribute(12, "src", (global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(MethodModel.Content.Path)));
                    __builder2.AddAttribute(13, "draggable", "false");
                    __builder2.AddAttribute(14, "b-v335gtnn06");
                    __builder2.CloseElement();
                }
                __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(15);
                // TextHeader selects the translated header. When it is null, int.MinValue is
                // passed to Translate as the Uid.
                __builder2.AddComponentParameter(16, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(MethodModel?.TextHeader ?? int.MinValue));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
