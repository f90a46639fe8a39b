namespace Eltador.Assets;

/// <summary>
/// This class is intended to be used as a lightweight subset of the <see cref="AssetDefinition"/> class.
/// </summary>
public class AssetDefinitionHead
{
  public string? Name { get; }

  public string? CategoryReference { get; }

  public string[]? Tags { get; }

  public bool IsEltadorAsset { get; }

  /// <summary>
  /// The category argument is stored as CategoryReference.
  /// </summary>
  public AssetDefinitionHead(string? name, string? category, string[]? tags, bool isEltadorAsset)
  {
    Name = name;
    CategoryReference = category;
    Tags = tags;
    IsEltadorAsset = isEltadorAsset;
  }
}
