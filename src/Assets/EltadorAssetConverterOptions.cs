using GlmSharp;
using System;

namespace Eltador.Assets
{
  #region Enumerations

  /// <summary>
  /// EltadorAssetConverterOptions defaults this to Retain.
  /// </summary>
  public enum CollisionModelHandling
  {
    Retain,
    Ignore,
    Generate
  }

  #endregion


  /// <summary>
  /// Carries options for assembling a 3D .avm asset from another 3D
  /// file format.
  /// </summary>
  [Serializable]
  public class EltadorAssetConverterOptions
  {
    /// <summary>
    /// The id of the package into which the converted asset is stored.
    /// </summary>
    public Guid AssetPackageId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// The id of variant the converted file from which geometry will be
    /// extracted.
    /// </summary>
    public Guid VariantId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// If yes, geometry with multiple split nodes will be collapsed into a
    /// single polygon soup.
    /// </summary>
    public bool CollapseMeshes { get; set; }

    /// <summary>
    /// A matrix which allows to alter the geometry during assembly of the
    /// 3D asset.
    /// </summary>
    /// <remarks>
    /// This matrix must not be set up to mirror geometry. Mirroring is
    /// automatically applied before transforming the geometry with this
    /// matrix. Geometry of type <see cref="Assets.CollisionModel"/> is
    /// mirrored and transformed before setting it, i.e. there is no special
    /// treatment with this transformation matrix for the case
    /// @CollisionModelHandling is set to
    /// <see cref="Assets.CollisionModelHandling.Generate"/>.
    /// </remarks>
    public mat4 Transformation { get; set; } = mat4.Identity;

    /// <summary>
    /// Defines how geometry and the file item of type
    /// <see cref="Assets.CollisionModel"/> is treated when re-assembling a
    /// three-dimensional asset.
    /// </summary>
    public CollisionModelHandling CollisionModelHandling { get; set; } =
      CollisionModelHandling.Retain;
  }
}
