/*
 * Renders an amount entry box by wrapping a single MaskedInputLite in a div and passing it the
 * pattern, mask, placeholder and styling state that the inherited text box holds. Text edits,
 * pattern-completion changes and clicks flow back from the masked input into the inherited
 * handlers. The value is two-way bound to Content, and the captured reference gives inherited code
 * access to the live masked input.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq.Expressions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.MoneyInput
{
    public class AmountTextBox : ExtTextBox
    {
        [Parameter] public decimal? PayMin { get; set; }
        [Parameter] public decimal? PayMax { get; set; }
        [Parameter] public bool ShowCommissionsGrid { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "b-3uzivz1m8p");
            builder.OpenComponent<MaskedInputLite>(2);
            builder.AddComponentParameter(3, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
            builder.AddComponentParameter(4, "Pattern", DisplayPattern);
            builder.AddComponentParameter(5, "PatternToken", PatternTokenValue);
            builder.AddComponentParameter(6, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
            builder.AddComponentParameter(7, "MaskChar", MaskChar);
            builder.AddComponentParameter(9, "PlaceholderText", CueText);
            builder.AddComponentParameter(10, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
            builder.AddComponentParameter(12, "IsPassword", IsPassword);
            // The container gets the disabled class only while Disabled is true, so the whole box
            // can be dimmed without changing the inner input's classes.
            builder.AddComponentParameter(13, "ContainerClass",
                CssHelper.Combine(ContainerClass, CssHelper.IfTrue(Disabled, "disabled", null)));
            // w-64 is always applied. active-input needs both HighlightIsActive and IsActive, and
            // error-input needs both HighlightHasError and IsError, so each highlight can be
            // switched off per instance.
            builder.AddComponentParameter(14, "Class",
                CssHelper.Combine("w-64",
                    CssHelper.IfTrue(IsKeyboardTarget, "is-active", null),
                    CssClass,
                    CssHelper.IfTrue(HighlightIsActive && IsActive, "active-input", null),
                    CssHelper.IfTrue(HighlightHasError && IsError, "error-input", null)));
            builder.AddComponentParameter(15, "Value", Content);
            // Value, ValueChanged and ValueExpression together form a two-way binding: each edit
            // is written straight into Content, which is sent back as Value on the next render.
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Content = value));
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<string>>)(() => Content));
            // The renderer fills in MaskedInput when the child component is created, so inherited
            // code that uses it has to run after the first render.
            builder.AddComponentReferenceCapture(18, reference => MaskedInput = (MaskedInputLite)reference);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
