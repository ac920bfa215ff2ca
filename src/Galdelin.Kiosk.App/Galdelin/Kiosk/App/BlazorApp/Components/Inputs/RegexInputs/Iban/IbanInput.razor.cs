/*
 * Handles a bank account number typed into a pattern mask. It decides completeness with a regular
 * expression and refuses characters that CanProceed rejects. Key presses come in through Add and
 * whole values through SetContent. Bound values come through OnSetBindValue, which extracts the
 * raw characters before calling SetContent. The rendered MaskedInputLite reports text and mask
 * fullness back through OnTextChanged and OnPatternFullChanged, and the latter recomputes
 * completeness.
 */
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MaskedInputs;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Iban;

public class IbanInput : RegexInput
{
    protected override bool GetIsComplete()
    {
        // Without a CompleteMask the entry never counts as complete. IsMatch succeeds on a match
        // anywhere in the text unless the pattern is anchored.
        if (!string.IsNullOrEmpty(CompleteMask))
        {
            try
            {
               return Regex.IsMatch(Content ?? string.Empty, CompleteMask);
            }
            catch (ArgumentException ex) 
            {
                Logger.LogError(ex, "Невалидные параматры с базы данных для CompleteMask {CompleteMask}", CompleteMask);
            }
        }
        return false;
    }

    protected async Task OnTextChanged(string? args)
    {
        Text = args;

        // Text is stored before the bound value is updated and before TextChanged is raised with
        // it.
        UpdateBindValue(args);

        await TextChanged.InvokeAsync(Text);
    }

    protected async Task OnPatternFullChanged(bool value)
    {
        IsPatternFull = value;

        // Completeness is recomputed each time the mask reports a change in fullness.
        await UpdateIsComplete();
    }

    public override async Task<bool> Add(string value)
    {
        // Once the field is full, every further key is refused without flagging an error.
        if (IsFull) 
            return false;

        if (CanProceed(Content + value))
        {
            Content += value;

            // MaskedInput is null until the reference capture in BuildRenderTree has run, so the
            // null-conditional call can yield no task at all.
            await (MaskedInput?.OnContentUpdated(Content)).InvokeNullable();

            await SetIsError(false);

            await OnContentChegedAsync();

            return true;
        }

        // A key rejected by CanProceed marks the field as in error and forces a re-render so the
        // error style shows.
        await SetIsError(true);
        StateHasChanged();

        return false;
    }

    public override async Task SetContent(string value)
    {
        // CanProceed checks the raw value itself, as Add does. A value that fails is dropped
        // silently, with no error flag as Add would set.
        var rawValue = ApplyMaskToRaw(value, DisplayPattern, PatternTokenValue, MaskChar);

        if (CanProceed(value))
        {
            await SetContentValue(value);

            await OnContentChegedAsync();
        }
    }

    protected override Task OnSetBindValue(string? value)
    {
        // Bound values arrive in masked form, so the raw characters are extracted before passing
        // through SetContent.
        var rawValue = ExtractRawFromMasked(value, DisplayPattern, PatternTokenValue, MaskChar);
        return SetContent(rawValue);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-container width-660");
        builder.AddAttribute(2, "b-77jc4jh8rv");

        builder.OpenComponent<MaskedInputLite>(3);
        builder.AddComponentParameter(4, "EnableHorizontalAutoscroll", EnableHorizontalAutoscroll);
        builder.AddComponentParameter(5, "Pattern", DisplayPattern);
        builder.AddComponentParameter(6, "PatternToken", PatternTokenValue);
        builder.AddComponentParameter(7, "IsPatternFullChanged", EventCallback.Factory.Create<bool>(this, OnPatternFullChanged));
        builder.AddComponentParameter(8, "MaskChar", MaskChar);
        builder.AddComponentParameter(10, "PlaceholderText", CueText);
        builder.AddComponentParameter(11, "TextChanged", EventCallback.Factory.Create<string>(this, OnTextChanged));
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, OnClickHandler));
        builder.AddComponentParameter(13, "ContainerClass", ContainerClass);
        // Besides the error class, this input marks a completed entry with complete-input.
        builder.AddComponentParameter(14, "Class", CssHelper.Combine("w-64", new string[]
        {
            CssHelper.IfTrue(IsKeyboardTarget, "is-active", null),
            CssClass,
            CssHelper.IfTrue(HighlightHasError && IsError, "error-input", null),
            CssHelper.IfTrue(IsComplete, "complete-input", null)
        }));
        builder.AddComponentParameter(15, "Value", Content);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Content = value; }));
        builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<string>>)(() => Content));
        builder.AddComponentReferenceCapture(18, component => { MaskedInput = (MaskedInputLite)component; });
        builder.CloseComponent();

        builder.AddMarkupContent(19, "\n    ");
        // Static separator line drawn under the masked input.
        builder.AddMarkupContent(20, "<div class=\"separator-line-container\" b-77jc4jh8rv><div class=\"separator-line\" b-77jc4jh8rv></div></div>");

        builder.CloseElement();
    }
}
