using System;
using System.ComponentModel;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// Provides access to embedded Eltador views.
    /// </summary>
    public interface IEmbeddedEltadorViewsProvider : IEmbeddedDataProvider<EltadorViewData>, INotifyPropertyChanged
    {
        /// <summary>
        /// Attempts to retrieve the <see cref="EltadorViewData"/> owned by this instance whose name matches the given term.
        /// </summary>
        /// <param name="viewName">The name of the viewpoint to search for.</param>
        /// <param name="viewData">A variable to hold the result object, or null if nothing was found.</param>
        /// <returns>True if the search was successful, false otherwise.</returns>
        bool TryGetViewData(string viewName, out EltadorViewData viewData);

        /// <summary>
        /// Returns the id and data of the embedded data, for the specified name.
        /// If such data does not already exist, it is created and saved.
        /// </summary>
        public (Guid Id, EmbeddedData<EltadorViewData> Data) GetOrCreateEmbeddedData(string viewName);

        /// <summary>
        /// Returns the view data stored under the id.
        /// </summary>
        EltadorViewData GetPayload(Guid id);
    }
}
