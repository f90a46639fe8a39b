/*
 * Compares lists by content: two lists are equal when they have the same count and their elements
 * are equal pairwise in order. The hash combines the element hashes in order.
 */
namespace Eltador.Comparer;

public class ListComparer<T>: IEqualityComparer<List<T>>
{
    public int GetHashCode(List<T> list)
    {
        var hash = 17;
        foreach (var element in list)
        {
            // Example: for a one-element list the hash is 17 * 23 + h = 391 + h, and a null
            // element contributes 0.
            hash = hash * 23 + (element != null? element.GetHashCode(): 0);
        }

        return hash;
    }

    public bool Equals(List<T> firstList, List<T> secondList)
    {
        if (ReferenceEquals(firstList, secondList))
        {
            return true;
        }

        if (firstList == null || secondList == null)
        {
            return false;
        }

        if (firstList.Count != secondList.Count)
        {
            return false;
        }

        for (var i = 0; i < firstList.Count; i++)
        {
            // The static object.Equals handles null elements and otherwise calls the element's own
            // Equals.
            if (!Equals(firstList[i], secondList[i]))
            {
                return false;
            }
        }
        return true;
    }
}
