/*
 * Routes two MediatR requests to AddressesRepository: counting the stored addresses, and writing
 * the addresses carried by the request.
 */
using Galdelin.Kiosk.Data.Handlers.Requests.Addresses;
using Galdelin.Kiosk.Data.Repository.Others;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers;

public class AddressesHandler(AddressesRepository addressesRepository)
    : IRequestHandler<GetAddressesCount, int>,
      IRequestHandler<UpdateAddresses, Unit>
{
    public Task<int> Handle(GetAddressesCount request, CancellationToken cancellationToken)
        => addressesRepository.GetCountAsync(cancellationToken);

    public async Task<Unit> Handle(UpdateAddresses request, CancellationToken cancellationToken)
    {
        // Awaited before Unit is returned, so the sender resumes only after the repository write
        // finishes.
        await addressesRepository.UpdateAsync(request.Addresses, cancellationToken);
        return Unit.Value;
    }
}
