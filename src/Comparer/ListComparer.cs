namespace Eltador.Comparer;

/// <summary>
/// Compares lists element by element in order, so the same items in another order are unequal.
/// </summary>
public class ListComparer<T>: IEqualityComparer<List<T>>
{
    public int GetHashCode(List<T> array)
    {
        // Order-sensitive hash; unchecked overflow just wraps. Null elements contribute 0. Throws
        // on a null list.
        var hash = 17;
        foreach (var element in array)
        {
            hash = hash * 23 + (element != null? element.GetHashCode(): 0);
        }

        return hash;
    }

    public bool Equals(List<T> firstArray, List<T> secondArray)
    {
        if (ReferenceEquals(firstArray, secondArray))
        {
            return true;
        }

        if (firstArray == null || secondArray == null)
        {
            return false;
        }

        if (firstArray.Count != secondArray.Count)
        {
            return false;
        }

        for (var i = 0; i < firstArray.Count; i++)
        {
            // Uses object.Equals, so elements are compared with their own Equals override.
            if (!Equals(firstArray[i], secondArray[i]))
            {
                return false;
            }
        }
        return true;
    }
}
