using Eltador.FileFormats.AssetFormat.Serialization;

namespace Eltador.Assets;

/// <summary>
///     Provides functionality for converting native files to Eltador assets.
/// </summary>
public interface IEltadorAssetConverter
{
    /// <summary>
    ///     Converts the specified asset file to an <see cref="AssetPackage" />.
    /// </summary>
    /// <param name="sourceFile">The source file to convert.</param>
    /// <param name="options">Additional options for the conversion.</param>
    /// <param name="cancellationToken">A token to cancel the async operation.</param>
    /// <returns>An asset package.</returns>
    AssetPackage ConvertToAsset(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Converts the specified asset file to a glTF file.
    /// </summary>
    /// <param name="sourceFile">The source file to convert.</param>
    /// <param name="options">Additional options for the conversion.</param>
    /// <param name="cancellationToken">A token to cancel the async operation.</param>
    /// <returns>A string containing the glTF JSON.</returns>
    string ConvertToGltf(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the materials binary data by a dummy string.
    /// </summary>
    /// <param name="sourceFile">The path to the collada dae file inside the zip package.</param>
    /// <returns>Path where the binary data is stored</returns>
    string DecryptMaterialTexture(string sourceFile);

    /// <summary>
    /// Replaces the materials dummy string by the actual binary data.
    /// </summary>
    /// <param name="sourceFile">The path to the collada dae file inside the zip package.</param>
    /// <returns>Path where the binary data is stored</returns>
    string EncryptMaterialTexture(string sourceFile);

    /// <summary>
    /// Checks if the collada model is encrypted.
    /// </summary>
    /// <param name="sourceFile">The path to the collada dae file inside the zip package.</param>
    /// <returns>The current state</returns>
    bool IsEncryptedMaterialTexture(string sourceFile);
}
