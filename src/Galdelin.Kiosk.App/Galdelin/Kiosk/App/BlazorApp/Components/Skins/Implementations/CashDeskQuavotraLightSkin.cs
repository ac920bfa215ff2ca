/*
 * Light variant: inherits everything from the cash-desk skin but reports IsLight.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;

/// <summary> Світла тема для банкомату для каси. </summary>
public class CashDeskQuavotraLightSkin : CashDeskQuavotraSkin
{
    public override string Name => "CashDeskQuavotraLight";
    public override bool IsLight => true;
}
