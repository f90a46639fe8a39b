/*
 * Records and queries ids of new content items, kept separately for each content type.
 */
namespace Eltador.Content;

public interface INewContentItemManager
{
    IEnumerable<Guid> GetNewItems(ContentType contentType);
    bool IsNew(ContentType contentType, Guid id);
    void RegisterNewItems(ContentType contentType, IEnumerable<Guid> ids);
}

public enum ContentType
{
    Asset,
    Material
}
