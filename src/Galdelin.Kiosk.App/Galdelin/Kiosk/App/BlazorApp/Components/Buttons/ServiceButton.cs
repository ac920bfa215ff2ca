/*
 * Renders a service tile with the service logo plus optional free-commission and new badges,
 * disabled when the service is inactive or in a technical break. The service comes from the
 * ServiceData parameter, otherwise from the ClienveldeNix parameter, otherwise from the current
 * item of the injected payments context. The tile re-renders whenever the language context reports
 * a change. It subscribes in OnInitialized and unsubscribes in Dispose.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.DefaultServiceButtonLogoDisplayer;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using System;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Interfaces.Languages;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class ServiceButton : BaseButton
{
    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    [Inject] public ILanguageContext LanguageContext { get; set; }


    protected override void OnInitialized()
    {
        base.OnInitialized();
        LanguageContext.LanguageChanged += OnLanguageChanged;     
    }

    private void OnLanguageChanged(object sender, EventArgs e)
    {
        // InvokeAsync moves the re-render onto the component's dispatcher, because the event may
        // be raised from another thread.
        InvokeAsync(StateHasChanged);
    }

    public override void Dispose()
    {
        // Removing the handler stops the shared language context from keeping and re-rendering a
        // disposed tile.
        LanguageContext.LanguageChanged -= OnLanguageChanged;
        base.Dispose();
    }

	[Parameter] public IClienveldeNix ClienveldeNix { get; set; }

    [Parameter] public IClientService ServiceData { get; set; }

    protected virtual IClientService Service => ServiceData ?? ClienveldeNix?.Service ?? ClienveldeNixsContext?.CurrentItem?.Service;

    [Parameter] public bool UseFreeLabel { get; set; }

    [Parameter] public bool UseNewLabel { get; set; }

    /// <summary>
    /// With no service, IsActive == false evaluates to false and the brake defaults to false, so a
    /// missing service never disables the tile.
    /// </summary>
    protected bool DisabledBase => Service?.IsActive == false || (Service?.InTechnicalBrake ?? false);

    /// <summary>
    /// IgnoreIsActive keeps the tile enabled regardless of the service state; it also adds the
    /// no-press-effect class when rendering.
    /// </summary>
    protected virtual bool ServiceDisabled => DisabledBase && !IgnoreIsActive;
    [Parameter] public bool IgnoreIsActive { get; set; }

    /// <summary>
    /// The badge needs both the caller's flag and the service property to be true.
    /// </summary>
    public bool IsFree => UseFreeLabel && (Service?.IsFreeCommission ?? false);

    public bool IsNew => UseNewLabel && (Service?.IsNew ?? false);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", CssHelper.Combine("btn-service", CssHelper.IfTrue(IgnoreIsActive, "no-press-effect", null), CssClass));
        builder.AddAttribute(2, "disabled", ServiceDisabled);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(4, "b-9kj4ytcks2");

        builder.OpenComponent<DefaultServiceButtonLogo>(5);
        builder.AddComponentParameter(6, "ImageUrl", Service?.ImageUrl);
        builder.AddComponentParameter(7, "ServiceData", Service);
        builder.CloseComponent();

        if (IsFree)
        {
            builder.AddMarkupContent(8, "<img src=\"Images/icons/free-commission-label.svg\" class=\"free-commission-label\" draggable=\"false\" b-9kj4ytcks2>");
        }

        if (IsNew)
        {
            builder.AddMarkupContent(9, "<img src=\"Images/icons/new-label.svg\" class=\"new-label\" draggable=\"false\" b-9kj4ytcks2>");
        }

        builder.CloseElement();
    }
}
