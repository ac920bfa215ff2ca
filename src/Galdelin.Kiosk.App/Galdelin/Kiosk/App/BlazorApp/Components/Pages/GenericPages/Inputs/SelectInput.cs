/*
 * Choice input over a list of live values. Picking SelectedItem copies the item's Val into Value
 * and announces that completion may have changed.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;

public class SelectInput : BaseInput, ISelectValue
{
    private string _value;
    private LiveValue _selectedItem;

    public string Value
    {
        get => _value;
        set
        {
            _value = value;
            OnPropertyChanged();
        }
    }

    public LiveValue SelectedItem

    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            SilentSetInputValue(value.Val);
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    public List<LiveValue> ItemsList { get; set; }

    /// <summary>
    /// Fixed at true for every instance.
    /// </summary>
    public bool InstantSelect => true;

    public string HeaderDescription { get; set; }

    /// <summary>
    /// Completion follows SelectedItem only, so setting Value directly leaves the input incomplete.
    /// </summary>
    public override bool IsInputComplete => SelectedItem != null;

    private void SilentSetInputValue(string value)
    {
        _value = value;
        OnPropertyChanged(nameof(Value));
    }

    public override bool HasValue => !string.IsNullOrEmpty(Value);
}
