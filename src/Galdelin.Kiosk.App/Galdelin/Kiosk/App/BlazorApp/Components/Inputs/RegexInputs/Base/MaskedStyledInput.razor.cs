/*
 * Masked editor whose display lives in a contenteditable div driven by a page script, while the
 * raw value travels through InputBase binding. The script is initialised on first render with Mask
 * and PlaceholderChar. Typing pulls the raw value from the script into CurrentValue, and values
 * changed from outside are pushed back into the script.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;

public class MaskedEditableInput : InputBase<string?>
{
    [Parameter]
    public string Mask { get; set; } = "00.00.00.00";

    [Parameter]
    public string PlaceholderChar { get; set; } = "_";

    [Inject]
    protected IJSRuntime JSRuntime { get; set; } = null!;

    private ElementReference EditableDiv;
    /// <summary>
    /// Last value exchanged with the script; comparing against it keeps a value the script just
    /// reported from being sent straight back.
    /// </summary>
    private string? _lastValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "contenteditable", "true");
        builder.AddAttribute(3, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        builder.AddAttribute(4, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, SyncValue));
        builder.AddAttribute(5, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, SyncValue));
        builder.AddElementReferenceCapture(6, __value => { EditableDiv = __value; });
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("maskedEditable.init", EditableDiv, Mask, PlaceholderChar);
            await JSRuntime.InvokeVoidAsync("maskedEditable.setValue", EditableDiv, CurrentValue);
            _lastValue = CurrentValue;
        }
    }

    /// <summary>
    /// Before the first render the element reference has no context, so nothing is sent; the first
    /// render sends the value itself.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Синхронизируем только если значение изменилось извне
        if (CurrentValue != _lastValue && EditableDiv.Context != null)
        {
            await JSRuntime.InvokeVoidAsync("maskedEditable.setValue", EditableDiv, CurrentValue);
            _lastValue = CurrentValue;
        }
    }

    /// <summary>
    /// Every string is accepted as is, so parsing never yields a validation error.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out string? result, out string validationErrorMessage)
    {
        result = value;
        validationErrorMessage = null;
        return true;
    }

    /// <summary>
    /// Setting CurrentValue raises the bound ValueChanged through InputBase; recording it in
    /// _lastValue stops the next parameter pass from echoing it back.
    /// </summary>
    private async Task HandleInput()
    {
        var raw = await JSRuntime.InvokeAsync<string?>("maskedEditable.getRaw", EditableDiv);
        CurrentValue = raw;
        _lastValue = raw;
    }

    /// <summary>
    /// Focus and blur re-send the current value so the script redraws it.
    /// </summary>
    private async Task SyncValue()
    {
        await JSRuntime.InvokeVoidAsync("maskedEditable.setValue", EditableDiv, CurrentValue);
    }
}
