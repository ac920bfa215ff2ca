/*
 * Runs a film download kiosk command through the shared RCLogic base, and when the base reports a
 * failure it deletes the film folder so no partial download is left behind.
 */
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing.SendLog.Utils;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Kiosk;

namespace Galdelin.Kiosk.Processing.DownloadFilm
{
    public class DownloadFilmLogic : RCLogic
    {
        private readonly ILogger _logger;

        public DownloadFilmLogic(KioskCommand command, IUpdatesApiClient client, ILogger logger )
            : base(command, client)
        {
            _logger = logger;
        }

        protected override void OnException()
        {
            SafeDeleteDirectory(DispatcherPathProvider.FilmFolder);
        }
    }
}
