namespace Eltador.Assets.Customization;

/// <summary>
/// The customisations chosen for placed assets: their parametric options and per-material data.
/// </summary>
public record PlacedAssetCustomizations(string? ParametricOptions, IReadOnlyDictionary<string, IMaterialCustomizationData>? Materials = null);
