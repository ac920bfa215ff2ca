/*
 * Lays out service pages, with the main page header above the routed page body. Both sit inside a
 * wrapper whose inline styles come from the shift-screen service, so the whole content can be
 * moved on screen. The layout starts the service on initialization and re-renders each time the
 * service reports a new shift, reading CurrentShift and WrapperStyle afresh. Its own
 * ComponentParams instance is cascaded by name to everything inside.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using CascadingParameters = Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Layout.Main;

public partial class ServicesLayout : BaseLayoutComponent
{
    [Inject] public IShiftScreenService ShiftScreenService { get; set; }   
    
    /// <summary>
    /// Both style strings are read at render time, so a new shift only shows after a re-render such
    /// as the one OnShiftChanged triggers.
    /// </summary>
    private string CurrentPaddingShift => ShiftScreenService.CurrentShift;
    private string WrapperStyle => ShiftScreenService.WrapperStyle;
    private CascadingParameters.ComponentParams ComponentParams = new() { NeedSyncContext = true };

    protected override void OnInitialized()
    {
        base.OnInitialized();
        ShiftScreenService.OnShiftChanged += OnShiftChanged;
        ShiftScreenService.Start();
        // Cleanup is tied to the base class token, which is cancelled in DisposeAsync. The
        // callback then unsubscribes and stops the service once, when the layout goes away.
        Token.Register(() =>
        {
            ShiftScreenService.OnShiftChanged -= OnShiftChanged;
            ShiftScreenService.Stop();
        });
    }
    
    private Task OnShiftChanged(string arg)
    {
        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, as the framework requires
        // when the shift event arrives from another thread.
        return this.InvokeAsync(() =>
        {
            StateHasChanged();
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<CascadingParameters.ComponentParams>>(0);
        builder.AddComponentParameter(1, "Value", ComponentParams);
        // Descendants pick this value up by the name ComponentParams as well as by its type.
        builder.AddComponentParameter(2, "Name", "ComponentParams");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "shift-content-wrapper");
            content.AddAttribute(6, "style", WrapperStyle);
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "page layout-container shift-content");
            content.AddAttribute(10, "style", CurrentPaddingShift);
            content.OpenComponent<MainPageHeader>(12);
            content.CloseComponent();
            content.AddMarkupContent(13, "\n            ");
            content.OpenElement(14, "main");
            content.AddAttribute(15, "class", "d-flex layout-content layout-content-services");
            content.AddContent(17, Body);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
