/*
 * Renders a service tile as a native button with a header image, a separator line and the service
 * name as caption, all taken from the service the page hands it, and routes the click to OnClick.
 * The image choice depends on ServiceDisabled, which this class ties to DisabledBase and to
 * having a service. The same flag
 * therefore both sets the disabled attribute and selects the greyed artwork.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class TopServiceButton : ServiceButton
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", CssHelper.Combine("btn-top-service", CssClass));
        __builder.AddAttribute(2, "disabled", ServiceDisabled);
        __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "stack-panel-vertical btn-top-service-container");

        // Each branch falls back to ImageUrl when its own top image is null, so a service with
        // only ImageUrl shows the same picture whether enabled or disabled.
        if (ServiceDisabled)
        {
            __builder.OpenElement(6, "img");
            __builder.AddAttribute(7, "src", Service?.TopImageDisabledUrl ?? Service?.ImageUrl);
            __builder.AddAttribute(8, "alt", Service?.Name);
            __builder.AddAttribute(9, "class", "header-img");
            __builder.AddAttribute(10, "draggable", "false");
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(11, "img");
            __builder.AddAttribute(12, "src", Service?.TopImageUrl ?? Service?.ImageUrl);
            __builder.AddAttribute(13, "alt", Service?.Name);
            __builder.AddAttribute(14, "class", "header-img");
            __builder.AddAttribute(15, "draggable", "false");
            __builder.CloseElement();
        }

        __builder.AddMarkupContent(16, "<div class=\"separator-line\"></div>\n        ");
        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "serv-name");
        __builder.OpenElement(19, "p");
        __builder.AddContent(20, Service?.Name);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();

        __builder.CloseElement();
    }

    /// <summary>
    /// A top tile shows only the service the page hands it: one the back office left empty is
    /// blank, not the current payment's service.
    /// </summary>
    protected override IClientService Service => ServiceData;

    /// <summary>
    /// Both the disabled attribute and the image choice above read this, so the tile's disabled
    /// state comes from DisabledBase, and an empty tile takes no tap.
    /// </summary>
    protected override bool ServiceDisabled => DisabledBase || Service == null;
}
