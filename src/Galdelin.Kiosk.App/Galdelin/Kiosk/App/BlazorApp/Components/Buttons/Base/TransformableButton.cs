/*
 * Button base that adds an IsSlim parameter for a slim variant.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons.Base;

public class TransformableButton : BaseButton
{
    [Parameter]
    public bool IsSlim { get; set; }
}
