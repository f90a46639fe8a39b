using System;
using System.Collections.Generic;

namespace Eltador.Data
{
    /// <summary>
    /// A read-only list that can be sorted.
    /// </summary>
    public interface ISortedCollection<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Sorts the collection using the default order.
        /// </summary>
        void Sort();

        /// <summary>
        /// Sorts the collection using the given comparer.
        /// </summary>
        void Sort(IComparer<T> comparer);

        /// <summary>
        /// Sorts the collection using the given compare function.
        /// </summary>
        void Sort(Func<T, T, int> compareFunc);
    }
}
