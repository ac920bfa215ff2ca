/*
 * Contract for finishing a received payment, optionally forced and cancellable, with a
 * validator-closed flag, a state reset and disposal.
 */
using System;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces
{
    public interface IPaymentFinalizer : IDisposable
    {
        bool ValidatorClosed { get; set; }
        
        Task<bool> CompleteReceiveAndLoadFinalPageAsync(bool force, CancellationToken token = default);
        Task<bool> CompleteReceiveAndLoadFinalPageSafeAsync(
            bool force,
            CancellationToken token = default);

        /// <summary>
        /// Only this method gives force a default, false.
        /// </summary>
        Task<bool> CompleteReceiveAsync(bool force = false, CancellationToken token = default);
        void ResetState();
    }
}
