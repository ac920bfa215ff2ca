/*
 * Renders a large service tile: a button holding a vertical container with the service logo from
 * DefaultServiceButtonLogo, plus a free-commission label image when IsFree holds. Here
 * ServiceDisabled is simply DisabledBase, and it drives both the button's disabled attribute and
 * which icon URL the logo receives. Service may be null; the null-conditional reads then pass null
 * as both the image URL and the service data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.DefaultServiceButtonLogoDisplayer;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class MainServiceBigButton : ServiceButton
{
    protected override bool ServiceDisabled => DisabledBase;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", CssHelper.Combine("btn-main-service", CssClass));
        builder.AddAttribute(2, "disabled", ServiceDisabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "stack-panel-vertical btn-top-service-container");
        // Each branch prefers a different group icon URL and falls back to ImageUrl when that URL
        // is null. The image classes are identical in both branches.
        if (ServiceDisabled)
        {
            builder.OpenComponent<DefaultServiceButtonLogo>(6);
            builder.AddComponentParameter(7, "ImageUrl", Service?.IconForServiceInGroupDisabledUrl ?? Service?.ImageUrl);
            builder.AddComponentParameter(8, "ImageClass", "serv-image");
            builder.AddComponentParameter(9, "DefaultImageClass", "serv-image");
            builder.AddComponentParameter(10, "ServiceData", Service);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DefaultServiceButtonLogo>(11);
            builder.AddComponentParameter(12, "ImageUrl", Service?.IconForServiceInGroupUrl ?? Service?.ImageUrl);
            builder.AddComponentParameter(13, "ImageClass", "serv-image");
            builder.AddComponentParameter(14, "DefaultImageClass", "serv-image");
            builder.AddComponentParameter(15, "ServiceData", Service);
            builder.CloseComponent();
        }
        builder.CloseElement();
        // The label is added after the logo container is closed, so it sits beside that container
        // inside the button, not within it.
        if (IsFree)
        {
            builder.AddMarkupContent(16, "<img src=\"Images/icons/free-commission-label-big.svg\" class=\"free-commission-label\" draggable=\"false\">");
        }
        builder.CloseElement();
    }
}
