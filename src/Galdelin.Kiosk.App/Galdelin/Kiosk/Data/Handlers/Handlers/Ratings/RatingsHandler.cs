/*
 * Deletes sent ratings older than a cutoff by passing the request's BeforeDate to the rating
 * repository, then returns Unit once the deletion finishes.
 */
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Ratings;
using Galdelin.Kiosk.Data.Repository.Others;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Ratings;

public class RatingsHandler(RatingRepository ratingRepository)
    : IRequestHandler<DeleteSentRatingsForPeriod>
{
    public async Task<Unit> Handle(DeleteSentRatingsForPeriod request, CancellationToken cancellationToken)
    {
        await ratingRepository.DeleteSentForPeriodAsync(request.BeforeDate, cancellationToken);
        return Unit.Value;
    }
}
