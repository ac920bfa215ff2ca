/*
 * Light variant: inherits its base skin unchanged except Name and IsLight.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;

/// <summary> Світла тема скіна. </summary>
public class VelritroLightSkin : VelritroSkin
{
    public override string Name => "VelritroLight";

    public override bool IsLight => true;
}
