/*
 * Settings for full name entry. Each name part has a process mask and a complete mask, and a
 * single combined field has its own pair for when single-field input is on. A flag controls
 * toggling input on space.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces
{
    public interface IFullNameDataProvider
    {
        bool ToggleFullNameInputOnSpace { get; }
        string FirstNameProcessMask { get; }
        string FirstNameCompleteMask { get; }
        string LastNameProcessMask { get; }
        string LastNameCompleteMask { get; }
        string MiddleNameProcessMask { get; }
        string MiddleNameCompleteMask { get; }
        bool UseSingleFieldFullNameInput { get; }
        string SingleFieldProcessMask { get; }
        string SingleFieldCompleteMask { get; }
    }
}
