/*
 * Renders one masked text box by passing this ExtTextBox's inherited pattern, mask, hint and error
 * state to a MaskedInputLite child. It adds a CSS class chosen from InputIcon. Content is two-way
 * bound to the child's Value. The child's text, pattern-full and click events go back to the
 * OnTextChanged, OnPatternFullChanged and OnClickHandler members this class uses but does not
 * declare. The captured child is kept in MaskedInput so inherited code can reach it.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes.IconTextBox
{
    public class IconExtTextBox : ExtTextBox
    {
        [Parameter]
        public InputIcon InputIcon { get; set; }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MaskedInputLite>(0);
            __builder.AddComponentParameter(1, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
            __builder.AddComponentParameter(2, "Pattern", DisplayPattern);
            __builder.AddComponentParameter(3, "PatternToken", PatternTokenValue);
            __builder.AddComponentParameter(4, "IsPatternFullChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
            __builder.AddComponentParameter(5, "MaskChar", MaskChar);
            __builder.AddComponentParameter(6, "PlaceholderText", CueText);
            __builder.AddComponentParameter(7, "TextChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnTextChanged));
            __builder.AddComponentParameter(8, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickHandler));
            __builder.AddComponentParameter(9, "ContainerClass", ContainerClass);
            // The class list always carries "w-64" and the icon class from InputIcon. It gets
            // "is-active" only while IsKeyboardTarget is set, and "error-input" only when
            // HighlightHasError and IsError are both true.
            __builder.AddComponentParameter(10, "Class", CssHelper.Combine("w-64", CssHelper.IfTrue(IsKeyboardTarget, "is-active"), CssClass, ConverterHelpers.GetIconClass(InputIcon), CssHelper.IfTrue(HighlightHasError && IsError, "error-input")));
            __builder.AddComponentParameter(11, "Value", Content);
            // Edits in the child write straight into Content, and the ValueExpression on the next
            // line names Content as the bound property.
            __builder.AddComponentParameter(12, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Content = __value, Content)));
            __builder.AddComponentParameter(13, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => Content));
            __builder.AddComponentReferenceCapture(14, __value => MaskedInput = (MaskedInputLite)__value);
            __builder.CloseComponent();
        }
    }
}
