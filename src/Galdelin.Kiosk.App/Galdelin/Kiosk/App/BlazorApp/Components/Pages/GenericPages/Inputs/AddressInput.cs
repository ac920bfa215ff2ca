/*
 * Holds free-text address input along with masks and keyboard options for the editor; every Value
 * assignment raises a change notification, and the field has a value once the text is non-empty.
 */
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class AddressInput : BaseInput
{
    private string _value;

    public string Value
    {
        get{ return _value; }
        set
        {
            _value = value;
            OnPropertyChanged();
        }
    }
    public string DisplayPattern { get; set; }
    public string? CompleteMask { get; set; }
    public string? ProcessMask { get; set; }
    public string? FullMask {  get; set; }

    public bool AutoShift { get; set; }
    public bool CapsLocked { get; set; }

    public override bool HasValue => !string.IsNullOrEmpty(Value);
}
