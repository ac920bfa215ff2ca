/*
 * Reads and writes kiosk properties through KioskPropertiesRepository. The two read requests fall
 * back to a caller-supplied default when the stored value is null or empty. The update requests
 * can change values in bulk or one at a time, and can set a property's timestamp on its own.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Kiosks;

public class KioskPropertiesHandler :
  IRequestHandler<GetKioskProperty, string>,
  IRequestHandler<GetKioskPropertyByName, string>,
  IRequestHandler<GetKioskPropertiesCount, int>,
  IRequestHandler<UpdateKioskProperties, Unit>,
  IRequestHandler<UpdateKioskProperty, Unit>,
  IRequestHandler<UpdateKioskPropertyTimeStamp, Unit>
{
    private readonly KioskPropertiesRepository _kioskPropertiesRepository;

    public KioskPropertiesHandler(KioskPropertiesRepository kioskPropertiesRepository)
    {
        _kioskPropertiesRepository = kioskPropertiesRepository;
    }

    public async Task<string> Handle(GetKioskProperty request, CancellationToken cancellationToken)
    {
        var result = await _kioskPropertiesRepository.GetKioskPropertyAsync(request.Type, cancellationToken);

        // An empty stored string counts as missing. For example, a stored "" with DefaultValue "5"
        // returns "5", so an empty value can never be read back through this request.
        return string.IsNullOrEmpty(result) ? request.DefaultValue : result;
    }

    public Task<int> Handle(GetKioskPropertiesCount request, CancellationToken cancellationToken)
    {
        return _kioskPropertiesRepository.GetCountAsync(cancellationToken);
    }

    public async Task<Unit> Handle(UpdateKioskProperties request, CancellationToken cancellationToken)
    {
        await _kioskPropertiesRepository.UpdateAsync(request.KioskProperties, cancellationToken);
        return Unit.Value;
    }

    /// <summary>
    /// This applies the same default rule as GetKioskProperty, but looks the property up by
    /// request.Property instead of request.Type.
    /// </summary>
    public async Task<string> Handle(GetKioskPropertyByName request, CancellationToken cancellationToken)
    {
        var result = await _kioskPropertiesRepository.GetKioskPropertyAsync(request.Property, cancellationToken);
        return string.IsNullOrEmpty(result) ? request.DefaultValue : result;
    }

    /// <summary>
    /// SetTimeStamp is passed through, so whether the timestamp changes with the value is the
    /// caller's choice.
    /// </summary>
    public async Task<Unit> Handle(UpdateKioskProperty request, CancellationToken cancellationToken)
    {
        await _kioskPropertiesRepository.UpdateKioskPropertyAsync(request.KioskProperty, request.Value, request.SetTimeStamp, cancellationToken);
        return Unit.Value;
    }

    /// <summary>
    /// Only the timestamp is written here, with the value taken from the request, and the
    /// property's value is left as it is.
    /// </summary>
    public async Task<Unit> Handle(UpdateKioskPropertyTimeStamp request, CancellationToken cancellationToken)
    {
        await _kioskPropertiesRepository.UpdateKioskPropertyTimeStampAsync(request.KioskProperty, request.TimeStamp, cancellationToken);
        return Unit.Value;
    }
}
