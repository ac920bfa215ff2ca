/*
 * Free-text input that carries the masks, display pattern, keyboard type and placeholder used by
 * the on-screen editor. Only Value raises change notifications, and the input has a value once
 * that text is non-empty.
 */
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;

public class SimpleInput : BaseInput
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

    public override bool HasValue => !string.IsNullOrEmpty(Value);

    public string DisplayPattern { get; set; }

    public string CompleteMask { get; set; }

    public string ProcessMask { get; set; }

    public string FullMask { get; set; }

    public bool AutoShift { get; set; }

    public bool CapsLocked { get; set; }

    public KeyboardType KeyboardType { get; set; }

    public string PlaceHolderText { get; set; }
}
