/*
 * Returns updated JPEG fragments carrying metadata of the type it declares.
 */
namespace Eltador.ImageMetadata;

internal interface IJpegFragmentMetadataWriter
{
    Type MetadataType { get; }

    List<JpegFragment> UpdateFragments(IReadOnlyList<JpegFragment> fragments, object metadata);
}
