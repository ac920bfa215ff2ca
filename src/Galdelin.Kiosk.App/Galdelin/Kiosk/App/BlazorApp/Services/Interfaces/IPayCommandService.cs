using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;

/// <summary>
/// Pay mass service
/// </summary>
public interface IPayCommandService
{
    /// <summary>
    /// Load mass pay page UI
    /// </summary>
    /// <param name="clienveldeNixs">Services list</param>
    Task LoadMultipleServicesPageAsync(ICollection<IClienveldeNix> clienveldeNixs, CancellationToken token = default);
}
