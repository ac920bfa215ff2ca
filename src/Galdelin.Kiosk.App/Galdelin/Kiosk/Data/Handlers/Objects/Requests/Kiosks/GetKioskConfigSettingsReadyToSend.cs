/*
 * Asks for the changed connection settings not sent yet.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class GetKioskConfigSettingsReadyToSend : IRequest<List<KioskConfigSetting>>
{
}
