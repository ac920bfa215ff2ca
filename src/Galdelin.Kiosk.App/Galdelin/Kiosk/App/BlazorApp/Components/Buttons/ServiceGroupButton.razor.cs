/*
 * Renders a service-category button showing the group's icon and translated name. The group data
 * comes from the GroupInfo parameter when it is given, otherwise from ServiceGroupMap for the
 * ServiceGroup value. Group is resolved again every time parameters are set, before rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Common.Consts;
using Galdelin.Kiosk.Data.Model.Services;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class ServiceGroupButton : BaseButton
{
    [Parameter]
    public ServiceGroup ServiceGroup { get; set; }

    [Parameter]
    public GroupInfo GroupInfo { get; set; }

    protected GroupInfo Group { get; set; }

    protected override void OnParametersSet()
    {
        // An explicit GroupInfo always wins over the map lookup, even when ServiceGroup is also
        // set.
        Group = GroupInfo ?? ServiceGroupMap.GetGroupInfo(ServiceGroup);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When neither source yields a group, nothing is rendered at all, not even an empty
        // button.
        if (Group is null)
        {
            return;
        }

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn-service-category " + CssClass);
        // No disabled attribute is set on this button, so the Disabled parameter has no effect
        // here.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.OpenElement(3, "img");
        builder.AddAttribute(4, "class", "logo-img");
        builder.AddAttribute(5, "src", Group.IconSrc);
        builder.AddAttribute(6, "draggable", "false");
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n        ");
        builder.OpenComponent<Translate>(8);
        builder.AddComponentParameter(9, "Uid", Group.Uid);
        builder.AddComponentParameter(10, "DefaultValue", Group.Name);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
