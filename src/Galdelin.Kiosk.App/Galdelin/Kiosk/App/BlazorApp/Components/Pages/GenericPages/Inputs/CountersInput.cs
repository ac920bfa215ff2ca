/*
 * Groups meters and is complete when all counters are, so an empty list is complete and a null one
 * is not.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class CountersInput : BaseInput
{
    public List<CounterInput> Counters { get; set; }

    public override bool IsInputComplete => Counters?.All(c => c.IsInputComplete) ?? false;

    public override bool HasValue => Counters?.Any(c => c.HasValue) ?? false;
}
