namespace Eltador.Assets;

/// <summary>
///  Provides file system categories.
/// </summary>
public interface IFileSystemCategoryProvider
{
    /// <summary>
    ///  Retrieves the file system categories from the specified source directory.
    /// </summary>
    /// <param name="sourceDirectory">The source directory to retrieve the file system categories from.</param>
    /// <returns>   A read-only dictionary mapping the paths of the file system categories to their associated <see cref="FileBasedCategoryData"/>, or <c>null</c> if the file system categories could not be determined.</returns>
    IReadOnlyDictionary<string, FileBasedCategoryData> GetFileSystemCategories(string sourceDirectory);
}
