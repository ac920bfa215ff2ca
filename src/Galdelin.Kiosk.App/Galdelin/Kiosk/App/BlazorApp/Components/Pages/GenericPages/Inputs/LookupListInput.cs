/*
 * Pick from a list driven by typed search text: Value doubles as the Filter, and SelectedItem
 * holds the chosen item. Typing raises LivePropertyChanged for live filtering, while selecting
 * writes the item's Val into Value without raising it.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class LookupListInput : BaseInput, ILiveValue, ISelectValue
{
    private string _value;
    public string Value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = value;
            // Only edits through this setter raise LivePropertyChanged.
            OnLivePropertyChanged();
            OnPropertyChanged(nameof(Value));
        }
    }

    private LiveValue? _selectedItem;
    public LiveValue? SelectedItem
    {
        get { return _selectedItem; }
        set
        {
            _selectedItem = value;
            // Going through SilentSetInputValue keeps a selection from being treated as a new
            // search, and clearing the selection also clears Value.
            SilentSetInputValue(value?.Val);
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }
    private string _headerDescription;
    public string HeaderDescription
    {
        get { return _headerDescription; }
        set
        {
            _headerDescription = value;
            OnPropertyChanged(nameof(HeaderDescription));
        }
    }

    public bool InstantSelect => false;

    public List<LiveValue> ItemsList { get; set; }

    public string DisplayPattern { get; set; }
    public string? CompleteMask { get; set; }
    public string? ProcessMask { get; set; }
    public string? FullMask { get; set; }

    public bool AutoShift { get; set; }
    public bool CapsLocked { get; set; }

    /// <summary>
    /// Typed text alone gives HasValue but not completeness; only a selected item completes the
    /// field.
    /// </summary>
    public override bool IsInputComplete => SelectedItem != null;
    public KeyboardType KeyboardType { get; set; }

    /// <summary>
    /// Строка поиска
    /// </summary>
    public string Filter => Value;

    public event EventHandler LivePropertyChanged;

    /// <summary>
    /// Writes the backing field directly, so LivePropertyChanged is skipped while Value listeners
    /// are still notified.
    /// </summary>
    private void SilentSetInputValue(string value)
    {
        _value = value;
        OnPropertyChanged(nameof(Value));
    }

    protected virtual void OnLivePropertyChanged()
    {
        LivePropertyChanged?.Invoke(this, EventArgs.Empty);
    }

    public override bool HasValue => !string.IsNullOrEmpty(Value);
}
