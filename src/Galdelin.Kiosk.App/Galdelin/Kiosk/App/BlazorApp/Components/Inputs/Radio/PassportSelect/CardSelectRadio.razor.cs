/*
 * Document-type radio button that reuses CustomRadioButton's click and selection logic but renders
 * its own markup, adding a custom-radio-item class and an extra attribute on both the label and
 * the icon. DocumentModel carries the chosen PassportType.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Radio.PassportSelect;

public class DocumentTypeRadio 
{
}

public class DocumentModel
{
    public PassportType DocumentType { get; set; }
}
public class DocumentTypeRadio<TValue> : CustomRadioButton<TValue>
{
    /// <summary>
    /// Sequence numbers differ from the base markup because of the extra attributes; Label shows
    /// only when ChildContent is absent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", CssHelper.Combine("custom-radio custom-radio-item", CssHelper.IfTrue(IsChecked, "active", null)));
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(3, "b-bbdme6hbl6");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", CssHelper.Combine("radio-btn-icon", CssHelper.IfTrue(IsChecked, "active", null)));
        builder.AddAttribute(6, "b-bbdme6hbl6");
        builder.CloseElement();
        if (ChildContent == null)
        {
            builder.AddContent(7, Label);
        }
        else
        {
            builder.AddContent(8, ChildContent);
        }
        builder.CloseElement();
    }
}
