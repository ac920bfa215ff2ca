/*
 * Polls a file on a fixed interval and raises an async event when it looks changed. The path comes
 * from a provider called on every tick, so the watched file can switch at runtime; a change means
 * a different length or a different path from the last one seen. Start links a token source to the
 * external token and runs the loop in the background, and Stop and Dispose cancel it.
 */
using Galdelin.Kiosk.CommonExtentions.Events;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.CommonExtentions.FileSystemHelpers
{
    public class FilePollingWatcher : IDisposable
    {
        private readonly Func<string> _pathProvider;
        private readonly TimeSpan _interval;
        private readonly CancellationToken _externalToken;
        private CancellationTokenSource _cts;
        private long _lastKnownSize;
        public event Func<string, Task> FileChangedAsync;
        private string _lastPath = string.Empty;

        public FilePollingWatcher(Func<string> pathProvider, TimeSpan interval, CancellationToken cancellationToken)
        {
            _pathProvider = pathProvider;
            _interval = interval;
            _externalToken = cancellationToken;
        }

        public void Start()
        {
            Stop();
            _cts = CancellationTokenSource.CreateLinkedTokenSource(_externalToken);
            _ = Task.Run(() => MonitorAsync(_cts.Token));
        }

        public void Stop()
        {
            Dispose();
        }

        private async Task MonitorAsync(CancellationToken cancellationToken)
        {
            using var timer = new PeriodicTimer(_interval);
            // Only cancellation is caught below; any other exception from the file checks or the
            // handlers ends the loop.
            try
            {
                while (await timer.WaitForNextTickAsync(cancellationToken))
                {
                    var path = _pathProvider();
                    // A missing path or file is skipped without touching the last recorded size
                    // and path.
                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                        continue;

                    var fi = new FileInfo(path);
                    fi.Refresh();

                    // Because the last path starts empty, the first existing file always fires
                    // once; content and timestamps are never compared.
                    if (fi.Length != _lastKnownSize || path != _lastPath)
                    {
                        _lastKnownSize = fi.Length;
                        _lastPath = path;
                        // invoke serial callbacks
                        if (FileChangedAsync != null)
                        {
                            await FileChangedAsync.InvokeAsyncSerially(path);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // normal
            }
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }

    }
}
