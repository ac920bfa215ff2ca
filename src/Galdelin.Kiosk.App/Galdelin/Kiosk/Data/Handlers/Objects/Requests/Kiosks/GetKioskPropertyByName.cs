/*
 * Asks for a kiosk property by name; DefaultValue comes back when it is empty.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;

public class GetKioskPropertyByName : IRequest<string>
{
    public string Property { get; }

    public string DefaultValue { get; }

    public GetKioskPropertyByName(string property, string defaultValue = null)
    {
        Property = property;
        DefaultValue = defaultValue;
    }
}
