/*
 * Same input behaviour as ExtTextBox, rendered inside a container div that gains the
 * complete-input class and a tick element once IsComplete is true. Unlike the ExtTextBox
 * rendering, it passes no IsPassword, no disabled class and no active-input highlight.
 * ContainerClass is applied to both the div and the masked input.
 */
using System.Linq.Expressions;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;

public class ExtTextBoxComplete : ExtTextBox {

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", CssHelper.Combine(
			CssHelper.Combine("input-container", ContainerClass, CssHelper.IfTrue(IsComplete, "complete-input", null)),
			"word-ellipsis"));
		builder.AddAttribute(2, "b-udzmon5ylf");

		builder.OpenComponent<MaskedInputLite>(3);
		builder.AddComponentParameter(4, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
		builder.AddComponentParameter(5, "Pattern", DisplayPattern);
		builder.AddComponentParameter(6, "PatternToken", PatternTokenValue);
		builder.AddComponentParameter(7, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
		builder.AddComponentParameter(8, "MaskChar", MaskChar);
		builder.AddComponentParameter(9, "PlaceholderText", CueText);
		builder.AddComponentParameter(10, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
		builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
		builder.AddComponentParameter(12, "ContainerClass", ContainerClass);
		// complete-input is set on the masked input as well as on the container.
		builder.AddComponentParameter(13, "Class", CssHelper.Combine("w-64",
			CssHelper.IfTrue(IsKeyboardTarget, "is-active", null),
			CssClass,
			CssHelper.IfTrue(HighlightHasError && IsError, "error-input", null),
			CssHelper.IfTrue(IsComplete, "complete-input", null)));
		builder.AddComponentParameter(14, "Value", Content);
		builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => Content = newValue));
		builder.AddComponentParameter(16, "ValueExpression", (Expression<Func<string>>)(() => Content));
		builder.AddComponentReferenceCapture(17, component => MaskedInput = (MaskedInputLite)component);
		builder.CloseComponent();

		// The tick exists only while the box is complete, so it appears and disappears as
		// IsComplete changes between renders.
		if (IsComplete) {
			builder.AddMarkupContent(18, "<div class=\"complete-tick\" b-udzmon5ylf></div>");
		}

		builder.CloseElement();
	}
}
