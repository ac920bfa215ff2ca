/*
 * Renders Value as an SVG QR code that the markup inserts as raw HTML. When Uid is non-zero, the
 * code holds Uid's translation, with Value as its default; Value itself stays as the parent passed
 * it. Each parameter set rebuilds the code only when that text or Uid changed since the last build.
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

        var value = Value;
        if (Uid != 0)
        {
            value = LanguageContext.TranslateWithDefault(Uid, Value);
        }

        if (_prevValue != value || _prevUid != Uid)
        {
            _prevUid = Uid;
            _prevValue = value;

            var qrGenerator = new QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(value, EccLevel);
           
            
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
            HasQRCode = !string.IsNullOrEmpty(value);
        }
    }
}
