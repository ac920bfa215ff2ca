/*
 * Shows a banner when the kiosk settings enable the NFC reader and the device search manager
 * reports that a reader was found; otherwise it renders the NfcNotFound fragment supplied by the
 * parent. Uid and DefaultValue go straight to Translate, so a parent can replace the banner text.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Nfc;

public class UseNfcPageBanner : ComponentBase
{
    [Inject]
    public SettingsConfig.SettingsManager SettingsManager { get; set; }

    [Inject]
    public global::Interfaces.Device.IDeviceSearchManager<global::Interfaces.Device.Readers.Nfc.INfcReader> CardReader { get; set; }


    [Parameter]
    public int Uid { get; set; } = 2450;

    [Parameter]
    public string DefaultValue { get; set; } = "ВВЕДІТЬ НОМЕР КАРТКИ АБО ПРИКЛАДІТЬ КАРТКУ ДО ЗЧИТУВАЧА";

    [Parameter]
    public RenderFragment NfcNotFound { get; set; }

    public SettingsConfig.Settings Settings => SettingsManager.Settings;

    /// <summary>
    /// CardReader, Device and IsFound may each be null, and any null counts as not found, so a
    /// missing reader hides the banner instead of throwing.
    /// </summary>
    protected bool IsVisibleNfcBanner => Settings.DeviceSettings.UseNfcReader && (CardReader?.Device?.IsFound.GetValueOrDefault() ?? false);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (IsVisibleNfcBanner)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "nfc-banner");
            __builder.AddAttribute(2, "b-h8mp5o1skk");
            __builder.OpenElement(3, "p");
            __builder.AddAttribute(4, "b-h8mp5o1skk");
            __builder.OpenComponent<Translate>(5);
            __builder.AddComponentParameter(6, "Uid", Uid);
            __builder.AddComponentParameter(7, "DefaultValue", DefaultValue);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n        <div class=\"nfc-banner-image\" b-h8mp5o1skk></div>");
            __builder.CloseElement();
            // Returning here keeps the NfcNotFound fragment from rendering next to the banner.
            return;
        }

        __builder.AddContent(9, NfcNotFound);
    }
}
