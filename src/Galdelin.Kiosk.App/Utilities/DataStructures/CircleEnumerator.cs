/*
 * Walks an array in a circle, starting just after a given item. CircleEnumerable holds the array
 * and the start item and creates a new CircleEnumerator for each foreach. The enumerator begins at
 * the start item's index, runs to the end, wraps to index 0 and stops just before the start item,
 * so the start item itself is never yielded. When the start item is not in the array, the walk is
 * a single pass from the first element.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities.DataStructures
{
    public class CircleEnumerator<T> : IEnumerator<T>
    {
        private readonly T[] _items;
        private readonly int? _endPosition;
        private int _position = -1;

        public CircleEnumerator(T[] items, T stopItem = default(T))
        {
            _items = items ?? throw new ArgumentNullException();

            // Array.IndexOf finds the first match, and the default stopItem also matches a
            // default(T) element in the array. For items A, B, C, D with stopItem C, the position
            // starts at 2 and the end at 1, so MoveNext yields D, A, B.
            _position = Array.IndexOf(_items, stopItem);
            _endPosition = (_position == -1) ? null : _position - 1;
        }

        public T Current
        {
            get
            {
                // Throws before the first step of a non-circular walk and after it has passed the
                // end.
                if (_position == -1 || _position >= _items.Length)
                {
                    throw new ArgumentException();
                }
                return _items[_position];
            }
        }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            // At the last index of a circular walk, Reset moves back to -1 so that the next step
            // lands on index 0.
            if (_position == _items.Length - 1 && _endPosition != null)
            {
                Reset();
            }

            if (_endPosition != null && _position == _endPosition)
            {
                return false;
            }

            if (_position < _items.Length - 1)
            {
                _position++;
                return true;
            }

            return false;
        }

        public void Reset()
        {
            _position = -1;
        }

        public void Dispose()
        {
        }
    }

    public class CircleEnumerable<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private readonly T _startItem;

        public CircleEnumerable(T[] items, T startItem = default(T))
        {
            _items = items;
            _startItem = startItem;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new CircleEnumerator<T>(_items, _startItem);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
