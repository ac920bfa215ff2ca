/*
 * Hands out kiosk configuration settings waiting to be sent and records when one was sent,
 * delegating both to the injected IDBSettingsConfig.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Interfaces.DB;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Kiosks;

public class KioskConfigSettingsHandler :
  IRequestHandler<GetKioskConfigSettingsReadyToSend, List<KioskConfigSetting>>,
  IRequestHandler<MarkConfigSettingsAsSent>
{
    private readonly IDBSettingsConfig _dBSettingsConfig;

    public KioskConfigSettingsHandler(IDBSettingsConfig dBSettingsConfig)
    {
        _dBSettingsConfig = dBSettingsConfig;
    }

    public async Task<List<KioskConfigSetting>> Handle(GetKioskConfigSettingsReadyToSend request, CancellationToken cancellationToken)
    {
        var result = await _dBSettingsConfig.GetSettingsConfigAsync(cancellationToken);
        return result;
    }

    /// <summary>
    /// The send time comes from the request rather than the clock, so the caller decides which
    /// timestamp is stored.
    /// </summary>
    public async Task<Unit> Handle(MarkConfigSettingsAsSent request, CancellationToken cancellationToken)
    {
        await _dBSettingsConfig.MarkConfigSettingsAsSentAsync(request.Id, request.SentDate, cancellationToken);

        return Unit.Value;
    }
}
