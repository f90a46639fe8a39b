using Eltador.Cad.Assets;
using Eltador.Cad.Documents;

namespace Eltador.Assets.Modification;

/// <summary>
/// Describes objects that are capable of modifying assets,
/// based on a set of specified asset operations.
/// </summary>
public interface IAssetModificator
{
    /// <summary>
    /// Gets the kind of transformations that the assets resulting from this modificator can support.
    /// </summary>
    TransformationCapabilities AssetTransformationCapabilities { get; }

    /// <summary>
    /// Performs modifications on the specified assets
    /// based on the provided set of asset operations.
    /// </summary>
    /// <param name="document">The document containing the assets to be processed.</param>
    /// <param name="progress">An optional progress monitor that is being updated in from 0-100.</param>
    /// <param name="operations">The operations to be executed on the selected assets.</param>
    /// <returns>A task that returns the results of the operations.</returns>
    Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(ICadDocument document, IProgress<int> progress, params IAssetOperation[] operations);
}
