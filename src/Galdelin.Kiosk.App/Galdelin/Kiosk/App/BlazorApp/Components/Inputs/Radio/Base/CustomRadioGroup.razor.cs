/*
 * Container that cascades itself to nested radio buttons so each can report a click, and that
 * two-way binds the selected value through Value and ValueChanged.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.Base;

public class CustomRadioGroup<TValue> : BaseComponent
{
    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    [Parameter]
    public TValue Value { get; set; } = default!;

    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    internal TValue CurrentValue => Value;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssHelper.Combine("custom-radio-container", CssClass));
        // The group instance itself is the cascaded value, which CustomRadioButton receives as
        // ParentGroup.
        builder.OpenComponent<CascadingValue<CustomRadioGroup<TValue>>>(2);
        builder.AddAttribute(3, "Value", this);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(5, ChildContent);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The local Value is set before the parent is notified, so the group holds the choice even if
    /// the parent does not bind it back.
    /// </summary>
    internal async Task ChangeValueAsync(TValue newValue)
    {
        Value = newValue;

        await ValueChanged.InvokeAsync(newValue);
    }
}
