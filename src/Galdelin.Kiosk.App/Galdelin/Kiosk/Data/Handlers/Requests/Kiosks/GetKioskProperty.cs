/*
 * A MediatR request for a string property value, selected by a KioskPropertyKeys key.
 */
using Galdelin.Kiosk.Data.Enums;

using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;

public class GetKioskProperty : IRequest<string>
{
    public KioskPropertyKeys Type { get; }
    public string DefaultValue { get; }

	public GetKioskProperty(KioskPropertyKeys type, string defaultValue = null)
	{
		Type = type;
		// A null default becomes an empty string, so DefaultValue is never null.
		DefaultValue = defaultValue ?? string.Empty;
	}
}
