using System;
using System.Collections.Generic;

namespace Eltador.Assets;

/// <summary>
/// Stores information about a category, including assets contained in the category.
/// </summary>
public struct CustomAssetsCategory
{
  /// <summary>
  /// The id of the category.
  /// </summary>
  public required Guid Id { get; init; }

  /// <summary>
  /// The name of the category.
  /// </summary>
  public required string Name { get; init; }

  /// <summary>
  /// A file path to an icon file which shall be used to represent the category graphically.
  /// </summary>
  public required string? IconPath { get; init; }

  /// <summary>
  /// The list of asset ids that are contained in the category.
  /// </summary>
  public required IReadOnlyList<Guid> Assets { get; init; }
}
