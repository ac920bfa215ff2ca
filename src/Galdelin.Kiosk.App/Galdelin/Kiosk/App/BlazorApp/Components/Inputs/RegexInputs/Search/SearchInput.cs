/*
 * Search field that puts a search icon inside a container before a MaskedInputLite. The masked
 * input is configured with the same pattern, mask, placeholder, class and two-way Content binding
 * as RegexInput. Pattern-full and text-changed events go to handlers it inherits, and the captured
 * reference is stored in MaskedInput for keyboard input to use.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using System;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Search
{
    public class SearchInput : ExtTextBox
    {
     
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // This container class name is the one the search styling uses, so renaming it would
            // drop that styling.
            __builder.AddAttribute(1, "class", "serch-container");
            __builder.AddAttribute(2, "b-qluvz3n0qk");
            __builder.AddMarkupContent(3, "<div class=\"base-logo-image search-normal-input\" b-qluvz3n0qk></div>\n    ");
            __builder.OpenComponent<MaskedInputLite>(4);
            __builder.AddComponentParameter(5, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
            __builder.AddComponentParameter(6, "Pattern", DisplayPattern);
            __builder.AddComponentParameter(7, "PatternToken", PatternTokenValue);
            __builder.AddComponentParameter(8, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
            __builder.AddComponentParameter(9, "MaskChar", MaskChar);
            __builder.AddComponentParameter(10, "PlaceholderText", CueText);
            __builder.AddComponentParameter(11, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            __builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
            __builder.AddComponentParameter(13, "ContainerClass", ContainerClass);
            // The active class follows IsKeyboardTarget, and the error class appears only when
            // HighlightHasError and IsError are both set.
            __builder.AddComponentParameter(14, "Class", Helpers.CssHelper.Combine("w-64", Helpers.CssHelper.IfTrue(IsKeyboardTarget, "is-active"), CssClass, Helpers.CssHelper.IfTrue(HighlightHasError && IsError, "error-input")));
            __builder.AddComponentParameter(15, "Value", Content);
            // Edits inside the masked input write straight to Content, keeping the binding
            // two-way.
            __builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Content = value));
            __builder.AddComponentParameter(17, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => Content));
            // The stored reference is null until the first render completes.
            __builder.AddComponentReferenceCapture(18, (value) => { MaskedInput = (MaskedInputLite)value; });
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
