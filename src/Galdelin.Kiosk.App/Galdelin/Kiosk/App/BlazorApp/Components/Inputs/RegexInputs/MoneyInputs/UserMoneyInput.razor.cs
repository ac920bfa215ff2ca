/*
 * Keeps a money amount in step between on-screen key presses and a bound decimal. Key presses go
 * through Add, which limits whole and decimal digits before handing the character to the base text
 * box. After every edit, UpdateState parses Content with ToStringHelper.Culture, sends the decimal
 * out through SetMoneyInput and MoneyInputChanged, and rebuilds the formatted ContentValue that is
 * shown. An amount set from outside goes the other way: it is formatted with DispalyFormat and fed
 * back through SetContent. The user edits the raw Content but sees ContentValue.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MoneyInputs;

public class UserMoneyInput : ExtTextBox
{
    [Parameter]
    public string DispalyFormat { get; set; } = "C2";

    protected string ContentValue { get; set; }

    /// <summary>
    /// Last bound amount seen by OnParametersSetAsync. It starts as null, so the first parameter
    /// set always formats the amount into Content.
    /// </summary>
    protected decimal? LastMoneyInput = null;

    [Parameter]
    public virtual decimal MoneyInput { get; set; }

    [Parameter]
    public EventCallback<decimal> MoneyInputChanged { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // Only a changed bound amount rewrites Content, so re-renders that carry the same amount
        // keep what the user has typed.
        if (LastMoneyInput != MoneyInput)
        {
            LastMoneyInput = MoneyInput;
            await SetContent(MoneyInput.ToMoneyString(DispalyFormat).TrimEnd());
        }

        await base.OnParametersSetAsync();
    }

    protected async Task UpdateState()
    {
        // Empty Content counts as zero. If parsing fails, TryParse leaves newValue at 0, so any
        // text it cannot read becomes 0.
        string value = string.IsNullOrEmpty(Content) ? "0.00" : Content;

        decimal.TryParse(value, System.Globalization.NumberStyles.Number, ToStringHelper.Culture, out var newValue);

        // SetMoneyInput calls back into UpdateState only when the amount changed. That second pass
        // finds the same value and stops, so the recursion ends after one extra round.
        SetMoneyInput(newValue);

        ContentValue = newValue.ToString(DispalyFormat, ToStringHelper.Culture).TrimEnd();

        StateHasChanged();
    }

    protected virtual void SetMoneyInput(decimal value)
    {
        if (MoneyInput != value)
        {
            MoneyInput = value;

            if (MoneyInputChanged.HasDelegate)
            {
                MoneyInputChanged.InvokeAsync(MoneyInput).RunSync();
            }

            UpdateState().RunSync();
        }
    }

    public override async Task SetContent(string value)
    {
        await base.SetContent(value);

        NormailizeContent();

        await UpdateState();
    }

    public override async Task<bool> Add(string value)
    {
        try
        {
            var content = Content + value;

            // Whole-digit cap, checked on the text after appending. With MaxChars 3 and Content
            // "123", pressing "4" gives "1234", whose part before the dot has 4 characters, so the
            // key is refused.
            if (MaxChars.HasValue && content.Split('.').FirstOrDefault()?.Length > MaxChars)
            {
                return false;
            }

            // Leading zeros are removed before appending, so "0" followed by "5" becomes "5"
            // rather than "05".
            RemoveFirstZeros();

            if (value.Length == 1 && (!MaxChars.HasValue || value.Length < MaxChars))
            {
                if (value == "." && Content?.Contains(".") == true)
                {
                    return false;
                }

                // At most two decimal digits are allowed: "12.5" accepts "0", but "12.50" refuses
                // any further digit.
                if (Content?.Contains(".") == true)
                {
                    var items = Content?.Split('.');
                    if (items != null && items.Length == 2 && items[1].Length >= 2)
                    {
                        return false;
                    }
                }

                return await base.Add(value);
            }

            return false;
        }
        finally
        {
            // Runs on every path, refusals included, so MoneyInput and ContentValue always match
            // Content after a key press.
            await UpdateState();
        }
    }

    public override async Task RemoveLast()
    {
        // Padding from the formatted amount is dropped first, so "12.50" is reduced to "12.5"
        // before the base removal acts on it.
        NormailizeContent();

        await base.RemoveLast();
        await UpdateState();
    }

    public override async Task ClearAll()
    {
        await base.ClearAll();

        await UpdateState();
    }

    private void RemoveFirstZeros()
    {
        while (Content.Length != 0 && Content[0] == '0')
        {
            Content = Content.Remove(0, 1);
        }
    }

    private void NormailizeContent()
    {
        // Trimming only when a dot is present keeps whole numbers such as "100" intact. "12.50"
        // becomes "12.5" and "12.00" becomes "12".
        if (Content.Contains("."))
        {
            Content = Content.TrimEnd('0').TrimEnd('.').TrimEnd();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssHelper.Combine("width-660 input-container", new string[] { CssClass }));
        builder.AddAttribute(2, "b-1p90201dpc");

        builder.OpenComponent<RegexInput>(3);
        // The inner input shows the formatted ContentValue, not the raw Content being edited;
        // edits to its text only update Text.
        builder.AddComponentParameter(4, "Content", ContentValue);
        builder.AddComponentParameter(5, "CssClass", CssHelper.Combine("w-64", new string[] { CssHelper.IfTrue(IsError, "error-input", null), CssHelper.IfTrue(IsComplete, "complete-input", null) }));
        builder.AddComponentParameter(6, "Text", Text);
        builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this, value => { Text = value; }));
        builder.CloseComponent();

        builder.AddMarkupContent(8, "\n    ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "curr-text");
        builder.AddAttribute(11, "b-1p90201dpc");
        // Currency label beside the amount, looked up by the translator with a fallback text.
        builder.OpenComponent<Translate>(12);
        builder.AddComponentParameter(13, "Uid", 206);
        builder.AddComponentParameter(14, "DefaultValue", "грн");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
