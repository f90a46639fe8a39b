using System.Collections.Generic;

namespace Eltador.EltadorSettings;

/// <summary>
/// Provides access to available horizon textures.
/// </summary>
public interface IHorizonTexturesProvider
{
    /// <summary>
    /// Returns the available horizon textures.
    /// </summary>
    IEnumerable<IHorizonTexture> GetAvailableTextures();
}

/// <summary>
/// Represents a horizon texture.
/// </summary>
public interface IHorizonTexture
{
    /// <summary>
    /// Gets the path to the texture file.
    /// </summary>
    string FileName { get; }

    /// <summary>
    /// Gets the unique identifier of the texture.
    /// </summary>
    string Id { get; }
}
