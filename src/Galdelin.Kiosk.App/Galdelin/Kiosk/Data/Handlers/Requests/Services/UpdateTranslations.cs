/*
 * Replaces the given translations.
 */
using Galdelin.Kiosk.Data.Model.Services;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Requests.Services;

/// <summary>
/// MediatR request answering Unit that holds the caller's translation list by reference; a null
/// list stays null.
/// </summary>
public class UpdateTranslations : IRequest<Unit>
{
    public List<Translation> Translations { get; }

    public UpdateTranslations(List<Translation> translations)
    {
        Translations = translations;
    }
}
