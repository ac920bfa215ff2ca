/*
 * Stand-in for Polly.Contrib.DuplicateRequestCollapser, which no registry serves: the one member the
 * kiosk calls, AsyncRequestCollapserPolicy<TResult>.Create(). Executions that run at the same time
 * under the same Context.OperationKey share one call of the delegate and its result; once that call
 * ends, the next execution starts a new one. Built on Polly 7's AsyncPolicy<TResult>.
 */
using System.Collections.Concurrent;

namespace Polly.Contrib.DuplicateRequestCollapser
{
    public sealed class AsyncRequestCollapserPolicy<TResult> : AsyncPolicy<TResult>
    {
        private readonly ConcurrentDictionary<string, Lazy<Task<TResult>>> _running = new();

        private AsyncRequestCollapserPolicy()
        {
        }

        public static AsyncRequestCollapserPolicy<TResult> Create() => new();

        protected override async Task<TResult> ImplementationAsync(
            Func<Context, CancellationToken, Task<TResult>> action,
            Context context,
            CancellationToken cancellationToken,
            bool continueOnCapturedContext)
        {
            string key = context.OperationKey ?? string.Empty;
            var call = new Lazy<Task<TResult>>(() => action(context, cancellationToken));
            var shared = _running.GetOrAdd(key, call);
            try
            {
                return await shared.Value.ConfigureAwait(continueOnCapturedContext);
            }
            finally
            {
                _running.TryRemove(new KeyValuePair<string, Lazy<Task<TResult>>>(key, shared));
            }
        }
    }
}
