/*
 * Yes/no answer where null means unanswered; any assignment raises Value and IsInputComplete, and
 * both completeness and HasValue mean non-null.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class LogicalInput : BaseInput
{
    private bool? _value;

    public bool? Value
    {
        get { return _value; }
        set
        {
            _value = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    public override bool IsInputComplete => Value != null;

    public override bool HasValue => Value != null;
}
