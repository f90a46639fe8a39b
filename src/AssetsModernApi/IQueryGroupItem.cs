using Eltador.Localization.Dto;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Describes an item of a query group, such as a category or a tag.
/// </summary>
public interface IQueryGroupItem
{
    /// <summary>
    /// Gets the identifier of the item.
    /// </summary>
    Guid Guid { get; }

    /// <summary>
    /// Gets the localized name of the item.
    /// </summary>
    LocalizedString Name { get; }
}
