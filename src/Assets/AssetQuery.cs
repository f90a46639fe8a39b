using System.Collections.Generic;

namespace Eltador.Assets
{
  /// <summary>
  /// This class encapsulates queries on asset searches. It unifies the
  /// asset searches for offline, online and Engine-based asset sources.
  /// </summary>
  public class AssetQuery
  {
    /// <summary>
    /// Query which returns all available assets in the current asset
    /// source.
    /// </summary>
    public static AssetQuery QueryAll { get; } = new AssetQuery();

    /// <summary>
    /// The private constructor is used only for QueryAll, which leaves Search, CategoryName and
    /// Tags all null.
    /// </summary>
    private AssetQuery()
    {
    }

    /// <summary>
    /// Each argument may be null. No validation is done here.
    /// </summary>
    public AssetQuery(string? search, string? categoryName,
      ICollection<string>? tags)
    {
      Search = search;
      CategoryName = categoryName;
      Tags = tags;
    }

    public string? Search { get; }

    public string? CategoryName { get; }

    public ICollection<string>? Tags { get; }
  }
}
