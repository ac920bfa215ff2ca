/*
 * Handles cassette requests for the kiosk's local store. Most handlers pass straight to the
 * cassettes repository, and opening a cassette first reads its capacity from the kiosk properties.
 * The re-registration check chains several of these handlers: it looks up the last open cassette
 * and, if that cassette is empty and sending empty cassettes is enabled, reports its removal to
 * the payments API with retries, then closes it locally and marks the close as sent. The handler
 * keeps no state of its own.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using Galdelin.Kiosk.Data.Repository.Payments;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Exceptions;
using Polly;
using Policy = Polly.Policy;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Payments;

public class CassettesHandler(
    ILogger<CassettesHandler> logger,
    CassettesRepository cassettesRepository,
    KioskPropertiesRepository kioskPropertiesRepository,
    IPaymentsApiClient paymentsApiClient,
    IMapper mapper,
    IKioskPropertyProvider kioskPropertyProvider)
    : IRequestHandler<GetLastOpenCassetteId, long>,
        IRequestHandler<OpenCassette>,
        IRequestHandler<GetNotSendCassettesCount, int>,
        IRequestHandler<MarkOpenedCassetteAsSend>,
        IRequestHandler<MarkClosedCassetteAsSend>,
        IRequestHandler<GetClosedCassetteToSend, Cassette>,
        IRequestHandler<GetOpenedCassetteToSend, Cassette>,
        IRequestHandler<GetLastOpenedCassette, Cassette>,
        IRequestHandler<GetCassetteById, Cassette>,
        IRequestHandler<GetCassetteByExternalId, Cassette>,
        IRequestHandler<GetLastClosedCassette, Cassette>,
        IRequestHandler<CloseCassette>,
        IRequestHandler<GetLastRemovedCassette, Cassette>,
        IRequestHandler<GetLastRemovedCassetteId, long?>,
        IRequestHandler<DeleteSentCassettesForPeriod>,
        IRequestHandler<EnsureCassetteReadyForReRegistrationRequest, bool>
{
    public Task<long> Handle(GetLastOpenCassetteId request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetLastOpenIdAsync(cancellationToken);
    }

    /// <summary>
    /// Reads the cassette capacity from the stored kiosk properties. Any value that int.TryParse
    /// rejects, a missing one included, falls back to 1000, so "abc" gives 1000 and "2000" gives
    /// 2000.
    /// </summary>
    private async Task<int> GetCassetteCapacityAsync(CancellationToken cancellationToken)
    {
        var cassetteCapacityValue = await kioskPropertiesRepository.GetKioskPropertyAsync(
            KioskPropertyKeys.CASSETTE_CAPACITY,
            cancellationToken);

        return int.TryParse(cassetteCapacityValue, out var cassetteCapacity) ? cassetteCapacity : 1000;
    }

    public async Task<Unit> Handle(OpenCassette request, CancellationToken cancellationToken)
    {
        // The capacity is resolved first because the repository's Open takes it as an argument for
        // the new cassette.
        var cassetteCapacity = await GetCassetteCapacityAsync(cancellationToken);
        cassettesRepository.Open(request.CassetteId, cassetteCapacity);
        return Unit.Value;
    }

    public Task<int> Handle(GetNotSendCassettesCount request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetReadyToSendCountAsync(request.IncludeOpen, request.IncludeClose, cancellationToken);
    }

    public async Task<Unit> Handle(MarkOpenedCassetteAsSend request, CancellationToken cancellationToken)
    {
        await cassettesRepository.MarkOpenedAsSendAsync(request.Id, cancellationToken);
        return Unit.Value;
    }

    public async Task<Unit> Handle(MarkClosedCassetteAsSend request, CancellationToken cancellationToken)
    {
        await cassettesRepository.MarkClosedAsSendAsync(request.Id, cancellationToken);
        return Unit.Value;
    }

    public Task<Cassette?> Handle(GetOpenedCassetteToSend request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetOpenedReadyToSendAsync(cancellationToken);
    }

    public Task<Cassette?> Handle(GetClosedCassetteToSend request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetClosedReadyToSendAsync(cancellationToken);
    }

    public Task<Cassette?> Handle(GetLastOpenedCassette request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetLastOpenAsync(cancellationToken);
    }

    public async Task<Unit> Handle(CloseCassette request, CancellationToken cancellationToken)
    {
        // ExternalId goes last, after the cancellation token, to match the repository method's
        // argument order.
        await cassettesRepository.CloseAsync(request.Id, request.UserId, request.CloseDate, cancellationToken, request.ExternalId);

        return Unit.Value;
    }

    public Task<Cassette?> Handle(GetCassetteById request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetById(request.Id, cancellationToken);
    }

    public Task<Cassette?> Handle(GetCassetteByExternalId request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetByExternalIdAsync(request.ExternalId, cancellationToken);
    }

    public Task<Cassette?> Handle(GetLastClosedCassette request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetLastClosedAsync(cancellationToken);
    }

    public Task<Cassette?> Handle(GetLastRemovedCassette request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetLastRemovedCassetteAsync(cancellationToken);
    }

    public Task<long?> Handle(GetLastRemovedCassetteId request, CancellationToken cancellationToken)
    {
        return cassettesRepository.GetLastRemovedCassetteAsyncId(cancellationToken);
    }

    public async Task<Unit> Handle(DeleteSentCassettesForPeriod request, CancellationToken cancellationToken)
    {
        await cassettesRepository.DeleteClosedForPeriodAsync(request.BeforeDate, cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// Returns true when nothing blocks re-registration or the empty cassette has been handled.
    /// Returns false when the open cassette still holds bills or any step throws.
    /// </summary>
    public async Task<bool> Handle(EnsureCassetteReadyForReRegistrationRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Calls this class's own handler, so the cassette comes from the same repository query
            // that GetLastOpenedCassette uses.
            var activeCassette = await Handle(new GetLastOpenedCassette(), cancellationToken);

            // Exits early when there is no cassette or it already has a CloseDate, or when it is
            // empty and SEND_EMPTY_CASSETTES reads false, with false passed as the fallback. For
            // example, an open cassette with 0 bills and the setting false returns true here and
            // nothing is sent.
            if (activeCassette is not { CloseDate: null }
                || activeCassette.Bills.Count == 0 && !kioskPropertyProvider.GetBool(KioskPropertyKeys.SEND_EMPTY_CASSETTES, false))
            {
                return true;
            }

            // Only an empty cassette reaches the send path. An open cassette with 3 bills skips
            // this block, and the method returns false.
            if (activeCassette.Bills.Count == 0)
            {
                // A missing user id is sent and stored as -1.
                var userId = request.UserId ?? -1;
                // One timestamp is taken so that the reported removal time and the local close
                // date are identical.
                var now = DateTime.UtcNow;
                var sent = false;

                try
                {
                    // Retries only on StatusCodeException, up to three times after the first call,
                    // so the API can be called four times. Any other exception skips the retries
                    // and goes to the catch below.
                    var policy = Policy
                    .Handle<StatusCodeException>()
                    .RetryAsync(3, (exception, attempt) =>
                    {
                        logger.LogInformation("Відправка пустої касети №{0} неуспішна. Спроба {1}/3", activeCassette.Id, attempt);
                        logger.LogError(exception.Message);
                    });

                    // The DTO is built once, outside the retried lambda, so every attempt sends
                    // the same removal fields that are set just after mapping.
                    var cassetteDto = mapper.Map<Garvifen.BusinessObjects.Cassette>(activeCassette);
                    cassetteDto.RemovedBy = userId;
                    cassetteDto.TimeRemoved = now;
                    cassetteDto.IsPartialEncashment = false;

                    await policy.ExecuteAsync(async () =>
                    {
                        logger.LogDebug("Відправка пустої касети №{0} на сервер...", activeCassette.Id);

                        await paymentsApiClient.CloseCassetteAsync(cassetteDto, cancellationToken);

                        logger.LogDebug("Відправка пустої касети №{0} успішна.", activeCassette.Id);
                    });
                    sent = true;
                }
                catch (Exception e)
                {
                    // A failed send is logged and swallowed, so the local close below still runs,
                    // but the cassette is left unmarked so it stays in the queue to send.
                    logger.LogError(e, "Error while sending empty cassette");
                }

                // Closes through this class's CloseCassette handler, using the same user id and
                // timestamp that were reported and no external id.
                await Handle(new CloseCassette(activeCassette.Id, userId, now, false, null), cancellationToken);
                // This runs only after the close has completed, and only when the send succeeded.
                if (sent)
                {
                    await Handle(new MarkClosedCassetteAsSend(activeCassette.Id), cancellationToken);
                }

                return true;
            }
        }
        catch (Exception e)
        {
            // Any exception from the lookup, the property read, the close or the mark step ends up
            // here, and the method then returns false.
            logger.LogError(e, "Error while ensuring cassette ready for re-registration");
        }

        return false;
    }
}
