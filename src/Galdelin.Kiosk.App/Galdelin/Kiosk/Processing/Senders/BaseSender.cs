/*
 * Base for the senders. It fetches the next item under a lock and keeps a set of ids in process,
 * so one item is not sent twice at the same time. Subclasses supply the query, the send itself and
 * the unsent count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Integration.Api;
using Utilities.DataStructures;

namespace Galdelin.Kiosk.Processing.Senders
{
    public abstract class BaseSender<TId, TValue> : ISender<TId, TValue>, INotSentItemsCounter
    {
        /// <summary>
        /// Static fields exist once per constructed generic type. All subclasses with the same TId
        /// and TValue therefore share one lock and one in-process set, as CassetteSender and
        /// EncashmentSender do.
        /// </summary>
        private static readonly object Locker = new object();
        private static readonly ExpirationList<TId> ItemsInProcess = new ExpirationList<TId>();
        private readonly Func<TValue, TId> _getIdFn;

        protected BaseSender(Func<TValue, TId> getIdFn)
        {
            _getIdFn = getIdFn;
        }

        public Task<TValue> GetItemToSend(List<TId> failedSend, CancellationToken cancellationToken) 
        {
            lock (Locker)
                return GetItemToSendInner(failedSend, cancellationToken);
        }

        /// <summary>
        /// Returns false without sending when the item's id is already in process. The finally
        /// removes the id even when the send throws, so a failure never leaves it marked.
        /// </summary>
        public virtual async Task<bool> SendItem(TValue item, IPaymentsApiClient client, CancellationToken cancellationToken)
        {
            if (item == null) 
                throw new ArgumentNullException(nameof(item));

            lock (Locker)
            {
                if (ItemsInProcess.Contains(_getIdFn(item)))
                    return false;

                ItemsInProcess.Add(_getIdFn(item), 2);
            }

            try
            {
                return await SendItemInnerAsync(item, client, cancellationToken);
            }
            finally
            {
                lock (Locker)
                    ItemsInProcess.Remove(_getIdFn(item));
            }
        }

        protected abstract Task<TValue> GetItemToSendInner(List<TId> failedSend, CancellationToken cancellationToken);

        protected abstract Task<bool> SendItemInnerAsync(TValue item, IPaymentsApiClient client, CancellationToken cancellationToken);

        public abstract Task<int> GetNotSentItemsCount(CancellationToken cancellationToken);
    }
}
