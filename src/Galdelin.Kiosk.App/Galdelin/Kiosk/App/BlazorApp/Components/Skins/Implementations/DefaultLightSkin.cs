/*
 * Light variant: inherits everything from DefaultSkin but reports IsLight, selecting theme-light.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;

/// <summary> Світла тема для основного банкомата. </summary>
public class DefaultLightSkin : DefaultSkin
{
    public override string Name => "DefaultLight";

    public override bool IsLight => true;
}
