/*
 * Holds one lazily built value that threads share. Get waits on a ManualResetEvent that stays
 * signalled except while RefreshThisValue calls the factory, and it builds the value through
 * RefreshThisValue when none is stored yet. A caller that finds its copy stale passes that copy to
 * RefreshThisValue. The factory runs only when the stored value still equals that copy, so a value
 * another thread has already replaced is not rebuilt.
 */
using System;
using System.Threading;

namespace Utilities.DataStructures
{
    public class ConcurrentItem<T> where T : IEquatable<T>, new()
    {
        private readonly Func<T> _valueFactory;
        private readonly ManualResetEvent _writeLock = new ManualResetEvent(true);
        private T _data;

        public ConcurrentItem(Func<T> valueFactory)
        {
            _valueFactory = valueFactory;

        }

        public T Get()
        {
            _writeLock.WaitOne();

            var data = _data;
            if (data == null)
            {
                RefreshThisValue(data);
            }

            return _data;
        }

        public void RefreshThisValue(T valueToRefresh)
        {
            var local = valueToRefresh;

            if (_data != null && !_data.Equals(local))
                return;

            lock (_writeLock)
            {
            _writeLock.WaitOne();
            try
            {
                // Resetting the event makes Get wait until the Set in finally, which runs even if
                // the factory throws.
                _writeLock.Reset();
                if (_data == null || _data.Equals(local))
                {
                    _data = _valueFactory.Invoke();
                }
            }
            finally
            {
                _writeLock.Set();
            }
            }
        }
    }


}
