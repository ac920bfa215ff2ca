/*
 * Runs phone-number verification with the same validate-args pair the full-name client uses and
 * offers a Zip-named variant of it. It also posts an UpdateUsedCns request, which returns its own
 * response type.
 */
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

public interface IPhoneNumberVerificationClient
{
    Task<OutValidateArgs> PhoneNumberVerificationRequest(InValidateArgs inRequestArgs, CancellationToken token = default);
    Task<OutValidateArgs> PhoneNumberVerificationRequestZip(InValidateArgs inRequestArgs, CancellationToken token = default);
    Task<UpdateUsedCnsReponse> UpdateUsedCns(UpdateUsedCnsRequest request, CancellationToken token = default);
}
