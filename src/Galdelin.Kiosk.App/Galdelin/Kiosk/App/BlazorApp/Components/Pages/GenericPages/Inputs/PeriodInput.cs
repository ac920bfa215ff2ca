/*
 * Pairs a begin date input with an end date input to form one period. The period is complete only
 * when both ends are complete, and it has a value when either end does.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;

public class PeriodInput : BaseInput
{
    private DateInput _end;

    private DateInput _begin;

    public DateInput Begin
    {
        get => _begin;
        set
        {
            _begin = value;
            OnPropertyChanged(nameof(Begin));
            // Completion depends on Begin, so its change is announced as well.
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    public DateInput End
    {
        get => _end;
        set
        {
            _end = value;
            OnPropertyChanged();
            // Completion depends on End, so its change is announced as well.
            OnPropertyChanged(nameof(IsInputComplete));
        }
    }

    public override bool IsInputComplete =>
        Begin?.IsInputComplete == true && End?.IsInputComplete == true;

    public override bool HasValue => Begin?.HasValue == true || End?.HasValue == true;
}
