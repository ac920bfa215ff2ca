/*
 * Sends a client full-name confirmation request and returns the validation result. A Zip-named
 * variant has the identical signature and types.
 */
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

public interface IClientFullNameService
{
    Task<OutValidateArgs> ConfirmClientFullNameRequest(InValidateArgs inRequestArgs, CancellationToken token = default);
    Task<OutValidateArgs> ConfirmClientFullNameRequestZip(InValidateArgs inRequestArgs, CancellationToken token = default);
}
