/*
 * Counts the translations.
 */
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

public class GetTranslationsCount : IRequest<int>
{
}
