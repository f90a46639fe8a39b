/*
 * Groups a sequence by a property path using Avalonia's DataGridCollectionView, then mirrors the
 * view's groups into a transformed observable collection. Each group's key and items become one
 * element of type T.
 */
using System;
using Avalonia.Collections;

namespace Eltador.Collections;

public static class CollectionExtensions
{
    public static TransformingObservableCollection<T, object> ToGroupedCollection<TSource, T>(
        this IEnumerable<TSource> source, IDispatcher dispatcher, string propertyName, Func<object, IReadOnlyList<object>, T> transform,
        Action<T> cleanup = null)
    {
        var collectionView = new DataGridCollectionView(source);
        collectionView.GroupDescriptions.Add(new DataGridPathGroupDescription(propertyName));

        // The result follows changes to the view's Groups; the optional cleanup runs for each
        // element the mirror removes or clears.
        return TransformingObservableCollection<T, object>.FromSource(dispatcher,
            collectionView.Groups, sourceObject =>
            {
                var item = (DataGridCollectionViewGroup)sourceObject;
                return transform(item.Key, item.Items);
            }, cleanup);
    }       
    
}
