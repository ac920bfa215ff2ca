/*
 * Holds the text read from a card; every assignment raises a notification, and a non-empty value
 * counts as present.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class CardReaderInput : BaseInput
{
    private string _value;

    public string Value
    {
        get { return _value; }
        set
        {
            _value = value;
            OnPropertyChanged();
        }
    }

    public override bool HasValue => !string.IsNullOrEmpty(Value);
}
