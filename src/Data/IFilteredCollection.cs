using System;
using System.Collections.Generic;

namespace Eltador.Data
{
    /// <summary>
    /// A read-only list whose visible items can be restricted by a filter.
    /// </summary>
    public interface IFilteredCollection<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Applies the given filter to the collection.
        /// </summary>
        void Filter(Func<T, bool> filter);
    }
}
