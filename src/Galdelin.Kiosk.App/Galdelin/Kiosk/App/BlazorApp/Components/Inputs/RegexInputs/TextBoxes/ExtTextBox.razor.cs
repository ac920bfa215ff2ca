/*
 * A RegexInput that renders a MaskedInputLite and checks every change with CanProceed. Keystrokes
 * are checked as the already mask-checked text plus the new character, and whole values are
 * checked as they would look laid out in DisplayPattern. An empty box counts as complete unless a
 * DisplayPattern is set. Setting ShowInput to true is a one-shot request: it is reset at once and
 * fires OnClick as though the box had been tapped.
 */
using System.Linq.Expressions;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;

public class ExtTextBox : RegexInput {
	[Parameter]
	public bool ShowInput { get; set; }

	[Parameter]
	public EventCallback<bool> ShowInputChanged { get; set; }

	protected override bool EmptyIsComplete => true;

	/// <summary>
	/// ShowInput is cleared and reported back before OnClick runs, so the request fires once for
	/// each true value from the parent.
	/// </summary>
	protected override async Task OnParametersSetAsync() {
		if (ShowInput) {
			ShowInput = false;
			if (ShowInputChanged.HasDelegate) {
				await ShowInputChanged.InvokeAsync(ShowInput);
			}
			if (OnClick.HasDelegate) {
				await OnClick.InvokeAsync(this);
			}
		}
		await base.OnParametersSetAsync();
	}

	protected override bool GetIsComplete() {
		// With a display pattern, an empty box is incomplete despite EmptyIsComplete.
		if (string.IsNullOrEmpty(Content) && !string.IsNullOrEmpty(DisplayPattern)) {
			return false;
		}
		return base.GetIsComplete();
	}

	protected async Task OnTextChanged(string args) {
		Text = args;
		UpdateBindValue(args);
		await TextChanged.InvokeAsync(Text);
	}

	protected async Task OnPatternFullChanged(bool value) {
		IsPatternFull = value;
		await UpdateIsComplete();
	}

	public override async Task<bool> Add(string value) {
		// A full box rejects input without flagging an error.
		if (IsFull)
			return false;

		// A rejected character marks the box as in error and re-renders it. An accepted one is
		// appended, the masked view is told about the new Content, and the error is cleared.
		if (CanProceed(MaskCheckedText + value)) {
			Content += value;
			await (MaskedInput?.OnContentUpdated(Content)).InvokeNullable();
			await SetIsError(false);
			await OnContentChegedAsync();

			return true;
		} else {
			await SetIsError(true);
			StateHasChanged();
		}
		return false;
	}

	public override async Task SetContent(string? value) {
		string? toCheck = ApplyMaskToRaw(value, DisplayPattern, PatternTokenValue, MaskChar);
		// A value that fails the check is dropped without setting the error state.
		if (CanProceed(toCheck)) {
			await SetContentValue(value);
			await OnContentChegedAsync();
		}
	}

	protected override Task OnSetBindValue(string? value) {
		// Bound values arrive in masked form, so the pattern is stripped first and the raw text
		// then goes through the validation in SetContent.
		string? rawOnly = ExtractRawFromMasked(value, DisplayPattern, PatternTokenValue, MaskChar);
		return SetContent(rawOnly);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenComponent<MaskedInputLite>(0);
		builder.AddComponentParameter(1, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
		builder.AddComponentParameter(2, "Pattern", DisplayPattern);
		builder.AddComponentParameter(3, "PatternToken", PatternTokenValue);
		builder.AddComponentParameter(4, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
		builder.AddComponentParameter(5, "MaskChar", MaskChar);
		builder.AddComponentParameter(6, "PlaceholderText", CueText);
		builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
		builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
		builder.AddComponentParameter(9, "IsPassword", IsPassword);
		builder.AddComponentParameter(10, "ContainerClass", CssHelper.Combine(ContainerClass, CssHelper.IfTrue(Disabled, "disabled", null)));
		builder.AddComponentParameter(11, "Class", CssHelper.Combine("w-64",
			CssHelper.IfTrue(IsKeyboardTarget, "is-active", null),
			CssClass,
			CssHelper.IfTrue(HighlightIsActive && IsActive, "active-input", null),
			CssHelper.IfTrue(HighlightHasError && IsError, "error-input", null)));
		builder.AddComponentParameter(12, "Value", Content);
		// Edits coming from the masked input are written straight to Content without CanProceed.
		builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue => Content = newValue));
		builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<string>>)(() => Content));
		builder.AddComponentReferenceCapture(15, component => MaskedInput = (MaskedInputLite)component);
		builder.CloseComponent();
	}
}
