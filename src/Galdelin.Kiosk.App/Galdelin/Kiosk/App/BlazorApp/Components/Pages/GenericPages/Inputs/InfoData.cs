/*
 * Plain text value without change notifications, present once non-empty.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
public class InfoData : BaseInput
{
    public string Value { get; set; }

    public override bool HasValue => !string.IsNullOrEmpty(Value);
}
