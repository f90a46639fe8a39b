namespace Eltador.BasicTypes;

/// <summary>
/// Describes the render quality modes.
/// </summary>
public enum RenderQuality
{
    /// <summary>Fast rendering preset. Prioritizes speed over quality.</summary>
    DRAFT = 0,

    /// <summary>Medium rendering preset. Balanced performance and visual quality.</summary>
    MEDIUM,

    /// <summary>High quality rendering preset. Emphasizes visual fidelity over speed.</summary>
    HIGH,

    /// <summary>Highest quality rendering preset. Optimized for maximum visual detail.</summary>
    ULTRA
}
