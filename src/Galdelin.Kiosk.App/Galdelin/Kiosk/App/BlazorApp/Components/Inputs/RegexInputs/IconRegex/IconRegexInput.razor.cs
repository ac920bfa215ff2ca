/*
 * Renders a masked text entry with an icon, keeping all input behaviour of RegexInput and
 * replacing only the markup. The mask settings, placeholder and callbacks are passed to a
 * MaskedInputLite. Its value is two-way bound to Content, and once rendered the instance is kept
 * in MaskedInput.
 */
using System.Linq.Expressions;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.IconRegex;

public class IconRegexInput : RegexInput
{
    [Parameter]
    public InputIcon InputIcon { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "b-4ywlebekfw");

        builder.OpenComponent<MaskedInputLite>(2);
        builder.AddComponentParameter(3, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
        builder.AddComponentParameter(4, "Pattern", DisplayPattern);
        builder.AddComponentParameter(5, "PatternToken", PatternTokenValue);
        builder.AddComponentParameter(6, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
        builder.AddComponentParameter(7, "MaskChar", MaskChar);
        builder.AddComponentParameter(9, "PlaceholderText", CueText);
        builder.AddComponentParameter(10, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
        builder.AddComponentParameter(12, "ContainerClass", ContainerClass);
        // Icon styling comes from ConverterHelpers.GetIconClass for the chosen InputIcon. The
        // error class appears only when HighlightHasError and IsError are both true, and unlike
        // IbanInput no completion class is added.
        builder.AddComponentParameter(13, "Class", CssHelper.Combine("w-64 icon-input", new string[]
        {
            CssHelper.IfTrue(IsKeyboardTarget, "is-active", null),
            CssClass,
            ConverterHelpers.GetIconClass(InputIcon, "number-inp"),
            CssHelper.IfTrue(HighlightHasError && IsError, "error-input", null)
        }));
        builder.AddComponentParameter(14, "Value", Content);
        // Edits in the masked input write straight back to Content, and ValueExpression points the
        // component at the same property.
        builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Content = value; }));
        builder.AddComponentParameter(16, "ValueExpression", (Expression<Func<string>>)(() => Content));
        // The captured instance lets code that works with MaskedInput reach the rendered
        // component; it stays unset until the first render.
        builder.AddComponentReferenceCapture(17, component => { MaskedInput = (MaskedInputLite)component; });
        builder.CloseComponent();

        builder.CloseElement();
    }
}
