/*
 * Light variant: inherits its base skin unchanged except Name and IsLight.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;

/// <summary> Світла тема скіна. </summary>
public class BrideViaLightSkin : BrideViaSkin
{
    public override string Name => "BrideViaLight";

    public override bool IsLight => true;
}
