/*
 * Renders Value as an SVG QR code that the markup inserts as raw HTML. Each parameter set rebuilds
 * the code only when Value or Uid changed since the last build. When Uid is non-zero, Value is
 * first replaced by its translation.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using QRCoder;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;

public partial class QrCode : BaseComponent
{
    [Parameter]
    public string Value { get; set; } = string.Empty;

    [Parameter]
    public string DarkColor { get; set; } = "#000000";

    [Parameter]
    public string LightColor { get; set; } = "#FFFFFF";
    
    [Parameter]
    public int Size { get; set; } = 300;
    
    [Parameter]
    public QRCodeGenerator.ECCLevel EccLevel { get; set; } = QRCodeGenerator.ECCLevel.M;

    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Parameter]
    public int Uid { get; set; }

    [Parameter]
    public bool DrawQuietZones { get; set; }

    private string SvgContent = string.Empty;
    /// <summary>
    /// Inputs of the last build; _prevValue holds the text after translation.
    /// </summary>
    private string _prevValue;
    private int _prevUid;

    public bool HasQRCode { get; set; }


    protected override void OnParametersSet()
    {
        // With no text and no Uid, nothing is generated and the SVG is emptied.
        if (string.IsNullOrWhiteSpace(Value) && Uid == 0)
        {
            SvgContent = string.Empty;
            HasQRCode = false;
            _prevValue = null;
            _prevUid = 0;
            return;
        }

        if (_prevValue != Value || _prevUid != Uid)
        {
            _prevUid = Uid;
            if (Uid != 0)
            {
                Value = LanguageContext.TranslateWithDefault(Uid, Value);
            }
            _prevValue = Value;

            var qrGenerator = new QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(Value, EccLevel);
           
            
            var svgQRCode = new SvgQRCode(qrCodeData);
            // Size is used for both width and height; the colours are passed through as given.
            var svgString = svgQRCode.GetGraphic(
                new System.Drawing.Size(Size, Size),
                DarkColor,
                LightColor,
                DrawQuietZones
                );

            SvgContent = svgString;
            // Only a non-empty final text makes the markup show the container.
            HasQRCode = !string.IsNullOrEmpty(Value);
        }
    }
}
