/*
 * Counts stored translations and replaces them, then has the language context drop its cache,
 * reload and notify listeners so that the interface picks up the new text.
 */
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Repository.Services;
using MediatR;
using Interfaces.Languages;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Services;

public class TranslationsHandler(TranslationsRepository translationsRepository,ILanguageContext languageContext)
	: IRequestHandler<GetTranslationsCount, int>, IRequestHandler<UpdateTranslations>
{
	public Task<int> Handle(GetTranslationsCount request, CancellationToken cancellationToken)=>
		translationsRepository.GetCountAsync(cancellationToken);

    public async Task<Unit> Handle(UpdateTranslations request, CancellationToken cancellationToken)
    {
        await translationsRepository.UpdateAsync(request.Translations, cancellationToken);
        //Сбрасываем кэш языка и перезагружаем переводы
        languageContext.ClearCache();
        languageContext.Reload();
        // Runs only after Reload has returned, so listeners are notified once the reloaded
        // translations are in place.
        languageContext.TriggerLanguageUpdate();
        return default;
    }
}
