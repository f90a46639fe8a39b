namespace Eltador.Assets.Customization;

/// <summary>
/// The customization of an asset material; implementations compare by value.
/// </summary>
public interface IMaterialCustomizationData
{
}
