/*
 * Logs each request that fails or is cancelled in the MediatR pipeline and never changes the
 * outcome, because every catch rethrows.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Modules.MediatR;

public class LoggingBehavior<TRequest, TResponse>(ILogger<LoggingBehavior<TRequest, TResponse>> logger)
    : IPipelineBehavior<TRequest, TResponse>
{
    private readonly ILogger _logger = logger;

    public async Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken,
        RequestHandlerDelegate<TResponse> next)
    {
        try
        {
            var response = await next();
            return response;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // This filter is checked first. A cancellation requested through the caller's own
            // token is logged only as a warning.
            _logger.LogWarning($"{typeof(TRequest).Name} - скасовано");
            throw;
        }
        catch (TaskCanceledException ex)
        {
            // A TaskCanceledException that is not caused by the caller's token is logged as an
            // error with its message only.
            _logger.LogError($"{typeof(TRequest).Name} - {ex.Message}");
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception is logged together with its stack trace.
            _logger.LogError(ex, $"{typeof(TRequest).Name}");
            throw;
        }
    }
}
