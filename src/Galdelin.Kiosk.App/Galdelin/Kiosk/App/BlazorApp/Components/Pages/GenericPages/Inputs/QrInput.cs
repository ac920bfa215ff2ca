/*
 * Holds the text to encode as a QR code, together with its size, an optional logo, a validity
 * period, and an info message with flags for what happens when the dialog closes. Only Value
 * raises change notifications, and the input has a value once that text is non-empty.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;

public class QrInput : BaseInput
{
    private string _value;

    public string Value
    {
        get => _value;
        set
        {
            _value = value;
            OnPropertyChanged(nameof(Value));
        }
    }

    public int Height { get; set; }
    public int Width { get; set; }
    public int? LogoMultimediaId { get; set; }
    public string LogoText { get; set; }

    public override bool HasValue => !string.IsNullOrEmpty(Value);

    public int? QrValidityPeriod { get; set; }

    public string InfoMessage { get; set; }

    public bool? IsErrorInfoMessage { get; set; }
    public bool? CloseDialogWindowClose { get; set; }
    public bool? GoToMainMenuAfterClose { get; set; }
    
    public bool? IsTwoStepQr { get; set; }
    
}
