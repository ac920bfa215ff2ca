/*
 * The processing server's message polls as one service: a client's payment confirmation, the
 * Telegram identification and the banks' push replies. PollerApiClient implements it; the
 * phone-number verification pollers take it as the poll client of their own request type.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.ClientConfirmation;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.BankVostok;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Mono;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

public interface IPollerService :
    IPollerClient<ClientConfirmationRequest, ClientConfirmationMessage>,
    IPollerClient<TelegramIdentifcationRequest, TelegramIdentifcationResponse>,
    IPollerClient<MonoPushRequest, MonoPushResponse>,
    IPollerClient<TelriRenPushRequest, TelriRenPushResponse>,
    IPollerClient<BankVostokPushRequest, BankVostokPushResponse>,
    IPollerClient<BankPushRequest, BankPushResponse>
{
}
