/*
 * Radio button that draws a label with an icon and adds the active class to both when IsChecked
 * holds. Clicking hands the button's Value to the CustomRadioGroup received as a cascading
 * parameter, which stores and reports the selection.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.Base;

public partial class CustomRadioButton<TValue> : BaseComponent
{
    [CascadingParameter]
    public CustomRadioGroup<TValue> ParentGroup { get; set; } = null!;

    [Parameter]
    public TValue Value { get; set; } = default!;

    [Parameter]
    public string Label { get; set; } = string.Empty;

    [Parameter] public RenderFragment ChildContent { get; set; } = null!;

    /// <summary>
    /// Checked while the group's current value is this button's value.
    /// </summary>
    protected bool IsChecked => ParentGroup != null && EqualityComparer<TValue>.Default.Equals(ParentGroup.CurrentValue, Value);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", CssHelper.Combine("custom-radio", CssHelper.IfTrue(IsChecked, "active", null)));
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", CssHelper.Combine("radio-btn-icon", CssHelper.IfTrue(IsChecked, "active", null)));
        builder.CloseElement();
        // Label appears only when no ChildContent is given; the two branches use separate sequence
        // numbers so rendering can tell them apart.
        if (ChildContent == null)
        {
            builder.AddContent(5, Label);
        }
        else
        {
            builder.AddContent(6, ChildContent);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Outside a group a click does nothing.
    /// </summary>
    protected async Task OnClick()
    {
        if (ParentGroup != null)
            await ParentGroup.ChangeValueAsync(Value);
    }
}
