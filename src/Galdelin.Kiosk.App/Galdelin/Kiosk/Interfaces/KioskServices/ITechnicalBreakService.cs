/*
 * Accepts a batch of per-service technical-break records to apply, asynchronously and cancellably.
 */
using Garvifen.BusinessObjects.Service;

namespace Galdelin.Kiosk.Interfaces.KioskServices;

public interface ITechnicalBreakService
{
    Task SetServiceInTechnicalBreaksAsync(IEnumerable<ServiceTechnicalBreak> technicalBreaksServices, CancellationToken token = default);
}
