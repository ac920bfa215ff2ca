/*
 * Holds the inputs for a panel that shows the provider's message under a translated header, or
 * hides it when the message is blank.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ProviderInfo;

public partial class ProviderInfoDisplayer : BaseComponent
{
    [Parameter]
    public string ProviderMessage { get; set; } = string.Empty;

    [Parameter]
    public int? HeaderUid { get; set; }
}
