/*
 * Contract for inputs told, asynchronously, when their content string changes.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Interfaces
{
    public interface IMaskedInput
    {
        Task OnContentUpdated(string value);
    }
}
