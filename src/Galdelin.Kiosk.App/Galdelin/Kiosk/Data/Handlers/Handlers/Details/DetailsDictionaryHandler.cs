/*
 * Answers GetDetailsDictionaryCount with the count from DetailsRepository. The request itself is
 * not read, and no caching or adjustment happens here.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Details;
using Galdelin.Kiosk.Data.Repository.Details;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Details;

public class DetailsDictionaryHandler : IRequestHandler<GetDetailsDictionaryCount, int>
{
    private readonly DetailsRepository _repository;

    public DetailsDictionaryHandler(DetailsRepository repository)
    {
        _repository = repository;
    }

    public async Task<int> Handle(GetDetailsDictionaryCount request, CancellationToken cancellationToken)
    {
        var count = await _repository.GetDetailsDictionaryCountAsync(cancellationToken);
        return count;
    }
}
