namespace Eltador.Materials;

[Serializable]
public enum EltadorMaterialType
{
	DEFAULT,
	GRASS,
	WATER,
	FOLIAGE,
	CLEARCOAT,
	CARPET,
	SELF_ILLUMINATED,
	GLASS,
}

/// <summary>
/// Central repository for value constraints of material editor values.
/// Keep these in sync with constraint settings in Material-Factory-Common.
/// </summary>
/// <remarks>
/// In case a constrained value is changed, there may also be changes needed in:
/// * Lib/Materials/Eltador/Factory/experiments/resources/material_library.mpd
/// * Lib/Materials/Eltador/Factory/experiments/tile_vis.py
/// </remarks>
public static class MaterialConstraints
{
    /// <summary>
    /// Emissive values are initialized to 5.
    /// </summary>
    public const float MaxEmissiveStrength = 100000.0f;

	/// <summary>
	/// Transparent values have slider ranged from [0, 1] while shader maps this to [0.06, 1].
	/// </summary>
	public const float MaxTransparentOpacity = 0.94f;

	/// <summary>
	/// Depth values have slider with range [0, 3] while cshader maps this to [0, 0.3].
	/// Initial value in Material-Factory-Common is 0.075.
	/// </summary>
	public const double BumpAmountScale = 10.0;
}
