/*
 * States of asset distribution: idle, generating, empty or pending distribution.
 */
namespace Eltador.RendererAssetLibrary;

public enum AssetDistributionState
{
    Idle,
    Generating,
    EmptyDistribution,
    PendingDistribution,
}
