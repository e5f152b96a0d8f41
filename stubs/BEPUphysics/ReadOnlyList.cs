// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System.Collections;
using System.Collections.Generic;

namespace BEPUphysics.DataStructures
{
    /// <summary>
    /// Read-only view of a list. Its enumerator walks by index without version checks, so the
    /// game may add or remove bodies and pairs while it loops over them.
    /// </summary>
    public struct ReadOnlyList<T> : IEnumerable<T>
    {
        private readonly List<T> _list;

        public ReadOnlyList(List<T> list)
        {
            _list = list;
        }

        public int Count
        {
            get { return _list == null ? 0 : _list.Count; }
        }

        public T this[int index]
        {
            get { return _list[index]; }
        }

        public bool Contains(T item)
        {
            return _list != null && _list.Contains(item);
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(_list);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Enumerator : IEnumerator<T>
        {
            private readonly List<T> _list;
            private int _index;
            private T _current;

            internal Enumerator(List<T> list)
            {
                _list = list;
                _index = -1;
                _current = default(T);
            }

            public T Current
            {
                get { return _current; }
            }

            object IEnumerator.Current
            {
                get { return _current; }
            }

            public bool MoveNext()
            {
                if (_list == null || ++_index >= _list.Count)
                {
                    return false;
                }
                _current = _list[_index];
                return true;
            }

            public void Reset()
            {
                _index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
