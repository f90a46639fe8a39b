/*
 * Persists promo code sets as JSON in a file under the local user data directory and keeps the
 * last loaded or stored value in memory. LoadPromoCodes reads the file only when nothing is
 * cached, and returns empty sets when the file does not exist. StorePromoCodes writes the file,
 * replaces the cache and then raises PromoCodesChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;
using Newtonsoft.Json;

namespace Eltador.PromoCodes;

/// <summary>
/// Handles the storage of potential promo codes in a local file without encryption.
/// </summary>
public sealed class PromoCodeStorage : IPromoCodeStorage
{
    private readonly string _storageFile;
    private readonly IFileSystemProvider _fileSystemProvider;
    private PromoCodeData? _cachedPromoCodeData;

    /// <inheritdoc/>
    public event EventHandler<EventArgs> PromoCodesChanged;

    public PromoCodeStorage(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories)
    {
        _fileSystemProvider = fileSystemProvider;
        _storageFile = Path.Combine(applicationDirectories.LocalUserData, "contentPromoCodes.json");
    }

    /// <inheritdoc/>
    public PromoCodeData? LoadPromoCodes()
    {
        // The file is read only while nothing is cached, so later calls return the cached value
        // without touching the file system.
        if (!_cachedPromoCodeData.HasValue)
        {
            if (_fileSystemProvider.Exists(_storageFile))
            {
                var jsonString = _fileSystemProvider.ReadAllText(_storageFile);
                _cachedPromoCodeData = JsonConvert.DeserializeObject<PromoCodeData>(jsonString);
            }
            else
            {
                _cachedPromoCodeData = new PromoCodeData
                {
                    AssetCodes = new HashSet<string>(),
                    MaterialCodes = new HashSet<string>()
                };
            }
        }

        return _cachedPromoCodeData.Value;
    }

    /// <inheritdoc/>
    public void StorePromoCodes(PromoCodeData? promoCodeData)
    {
        var jsonString = JsonConvert.SerializeObject(promoCodeData);
        
        // Ensure that the directory exists.
        _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(_storageFile));

        _fileSystemProvider.WriteAllText(_storageFile, jsonString);

        // The cache is updated only after the write returns, so a write that throws keeps the
        // previous value and raises no event.
        _cachedPromoCodeData = promoCodeData;
        PromoCodesChanged?.Invoke(this, EventArgs.Empty);
    }
}
