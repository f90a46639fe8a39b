using Eltador.Assets.Modification;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Represents a modification to a placed asset instance.
/// </summary>
public interface ICustomizationOperation : IAssetOperation
{
    /// <summary>
    /// The serialized parametric options applied by this operation.
    /// </summary>
    string ParametricOptionsData { get; }
}
