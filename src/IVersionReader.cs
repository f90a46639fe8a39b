/*
 * Reads build and version details as strings and as typed values.
 */
namespace Eltador;

public interface IVersionReader
{
    string ReadBuildDate();

    string ReadProductVersion();

    DateTime BuildTime { get; }

    Version ProductVersion { get; }

    string ReadTechnicalVersion();
}
