/*
 * Applies a theme change requested by a remote command and reports whether it happened. The skin
 * name is read from the command's raw arguments. The change goes through the skin manager only
 * when the named skin is available and the kiosk's SkinKiosk property does not name an available
 * skin, which acts as a lock. The outcome and any error text are written onto the command before
 * it is passed to SendCommandResult.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Modules.Downloaders.Interfaces;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog;
using Galdelin.Kiosk.Utilities;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Kiosk;
using System.Threading;
/// <summary>
/// Обработчик запроса смены скина.
/// </summary>
namespace Galdelin.Kiosk.Processing.Mediator.Handlers
{
    public class UpdateSkinHandler :
        BaseCommandHandler,
        IRequestHandler<UpdateSkinRequest>
    {
        private readonly IKioskPropertyProvider _kioskPropertyProvider;
        private readonly global::Interfaces.Skins.ISkinManager _skinManager;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="UpdateSkinHandler"/>.
        /// </summary>
        /// <param name="serviceProvider">Провайдер сервисов.</param>
        /// <param name="logger">Сервис для ведения журнала.</param>
        /// <param name="kioskPropertyProvider">Сервис для доступа к настойкам.</param>
        public UpdateSkinHandler(
            IServiceProvider serviceProvider,
            ILogger<UpdateSkinHandler> logger,
            IKioskPropertyProvider kioskPropertyProvider,
            global::Interfaces.Skins.ISkinManager skinManager)
            : base(serviceProvider, logger)
        {
            _kioskPropertyProvider = kioskPropertyProvider;
            _skinManager = skinManager;
        }

        /// <summary>
        /// result stays false unless the skin manager change completes. An empty skin name skips
        /// every check and reports failure with an empty message.
        /// </summary>
        public async Task<Unit> Handle(UpdateSkinRequest request, CancellationToken cancellationToken)
        {
            KioskCommand? kioskCommand = request.Command;
            bool result = false;
            string message = string.Empty;
            string skinName = string.Empty;
            string userId = string.Empty;


            if (!string.IsNullOrEmpty(kioskCommand?.RawArgs))
            {
                KioskArguments args = new KioskArguments(kioskCommand.RawArgs);
                // Values come from the user_id and skin_name keys. user_id is only logged.
                userId = args["user_id"]?.ToString();
                skinName = args["skin_name"]?.ToString();
            }

            Logger.LogInformation("Зміна скіна user_id = {0}, skin = {1}.", userId, skinName);

            Dictionary<string, Interfaces.Skins.ISkin> exsitingSkins = new();

            // An empty default means no skin is locked.
            var kioskSkin = await _kioskPropertyProvider.GetStringAsync(
                    KioskPropertyKeys.SkinKiosk,
                    "", cancellationToken);

            if (!string.IsNullOrEmpty(skinName))
            {
                try
                {
                    exsitingSkins = _skinManager.AvailableSkins.ToDictionary(o => o.Key, o => o.Value);

                    // The lock applies only when the stored name matches an available skin, so an
                    // unknown stored value does not block changes.
                    if (!string.IsNullOrEmpty(kioskSkin) && exsitingSkins.ContainsKey(kioskSkin))
                    {
                        message += "На терміналі заборонено змінювати скін";
                    }
                    else
                    {
                        if (exsitingSkins.ContainsKey(skinName))
                        {
                            await _skinManager.ChangeAndSaveSkinAsync(skinName);

                            result = true;
                        }
                        else
                        {
                            message += "Скін " + skinName + " не знайдено.";
                        }
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Any error from reading or changing skins replaces the message with the
                    // exception text. Cancellation is not caught, so it propagates and no result
                    // is sent.
                    message = ex.Message;
                }
            }

            if (kioskCommand != null)
            {
                kioskCommand.ExecutedSuccess = result;
                kioskCommand.ErrorMessage = message;
            }

            // This call is made even when the request had no command, in which case it receives
            // null.
            await SendCommandResult(kioskCommand, cancellationToken);

            return Unit.Value;
        }
    }
}
