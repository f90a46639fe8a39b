using Eltador.RendererAssetLibrary;
using System;
using System.Security.Cryptography;

namespace Eltador.Assets
{
  /// <summary>
  /// Enables access to the asset feature implementations for the asset
  /// source <see cref="AssetSourceType.LOCAL"/>: the components that read assets from disk.
  /// </summary>
  public class AssetComponentResolver : IAssetComponentResolver
  {
    /// <summary>
    /// Each factory is called again on every Resolve call, so callers get whatever instance the
    /// factory hands out each time. No instance is cached here.
    /// </summary>
    public AssetComponentResolver(
      Func<IAssetDefinitionQueryProvider> assetDefinitionQueryProviderFactory,
      Func<IAssetDefinitionLoader> assetDefinitionLoaderFactory,
      Func<IAssetPackageLoader> assetPackageLoaderFactory,
      Func<IAssetFileProvider> assetFileProviderFactory)
    {
      _assetDefinitionQueryProviderFactory = assetDefinitionQueryProviderFactory;
      _assetDefinitionLoaderFactory = assetDefinitionLoaderFactory;
      _assetPackageLoaderFactory = assetPackageLoaderFactory;
      _assetFileProviderFactory = assetFileProviderFactory;
    }

    /// <summary>
    /// Checks if only asset source types which are supported exist.
    /// </summary>
    /// <param name="sourceType">The asset source type to check.</param>
    /// <exception cref="NotImplementedException">Thrown if the asset
    /// source type is not supported.</exception>
    private void CheckAssetSourceType(AssetSourceType sourceType)
    {
      // Only LOCAL is served; every other AssetSourceType value is rejected.
      if (sourceType != AssetSourceType.LOCAL)
      {
        throw new NotImplementedException(
          "IAssetComponentResolver.Resolve methods should only be called with "
          + "AssetSourceType.Local!");
      }
    }

    public IAssetDefinitionQueryProvider ResolveAssetDefinitionQueryProvider(
      AssetSourceType sourceType)
    {
      // The check runs before the factory, so for a rejected source the factory is never invoked.
      CheckAssetSourceType(sourceType);
      return _assetDefinitionQueryProviderFactory();
    }

    public IAssetDefinitionLoader ResolveAssetDefinitionLoader(
      AssetSourceType sourceType)
    {
      CheckAssetSourceType(sourceType);
      return _assetDefinitionLoaderFactory();
    }

    public IAssetPackageLoader ResolveAssetPackageLoader(
      AssetSourceType sourceType)
    {
      CheckAssetSourceType(sourceType);
      return _assetPackageLoaderFactory();
    }

    public IAssetFileProvider ResolveAssetFileProvider(
      AssetSourceType sourceType)
    {
      CheckAssetSourceType(sourceType);
      return _assetFileProviderFactory();
    }

    private readonly Func<IAssetDefinitionQueryProvider> _assetDefinitionQueryProviderFactory;
    private readonly Func<IAssetDefinitionLoader> _assetDefinitionLoaderFactory;
    private readonly Func<IAssetPackageLoader> _assetPackageLoaderFactory;
    private readonly Func<IAssetFileProvider> _assetFileProviderFactory;
  }
}
