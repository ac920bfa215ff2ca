/*
 * What PaymentsReceiver.TryInstallNewCassetteAsync gives back: the id of the open cassette (0 when
 * none could be had) and whether the cash-limit error was cleared for a new one.
 */
namespace Galdelin.Kiosk.Processing;

public record CassetteResult(long CassetteId, bool LimitErrorCleared = false);
