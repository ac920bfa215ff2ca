/*
 * Answers GetBlacklistDetailsDictionaryCount with the count that DetailsRepository reads. The
 * request object is not inspected, and the number is returned exactly as the repository gives it.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Details;
using Galdelin.Kiosk.Data.Repository.Details;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Details;

public class BlacklistDetailsDictionaryHandler : IRequestHandler<GetBlacklistDetailsDictionaryCount, int>
{
    private readonly DetailsRepository _repository;

    public BlacklistDetailsDictionaryHandler(DetailsRepository repository)
    {
        _repository = repository;
    }

    public async Task<int> Handle(GetBlacklistDetailsDictionaryCount request, CancellationToken cancellationToken)
    {
        var count = await _repository.GetBlacklistDetailsDictionaryCountAsync(cancellationToken);
        return count;
    }
}
