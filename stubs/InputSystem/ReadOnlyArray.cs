// Stand-in for UnityEngine.InputSystem.Utilities.ReadOnlyArray<T> (Input System package): a read-only
// view of a slice of an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>
    /// Offers only Count, the indexer and enumeration, fewer members than the package's
    /// ReadOnlyArray.
    /// </summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] m_Array;
        readonly int m_Start;
        readonly int m_Length;

        public ReadOnlyArray(TValue[] array) : this(array, 0, array?.Length ?? 0) { }

        public ReadOnlyArray(TValue[] array, int index, int length)
        {
            m_Array = array;
            m_Start = index;
            m_Length = length;
        }

        public int Count => m_Length;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Length) throw new ArgumentOutOfRangeException(nameof(index));
                return m_Array[m_Start + index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return m_Array[m_Start + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
