/*
 * Persists OAuth tokens per authentication target as AES-encrypted JSON files under a Sessions
 * folder in the local user data directory. Each target string is hashed with SHA-1. The hash names
 * the file, and its first 16 bytes become the AES IV. Storing, reading and removing one target
 * therefore always resolve to the same file and cipher settings. Reads turn any failure into a
 * logged miss instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Eltador.FileSystem;

using Newtonsoft.Json;

namespace Eltador.UserAccounts
{
    public class OAuthTokenCache
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private readonly string _basePath;

        private static SHA1 Sha1 { get; } = SHA1.Create();

        /// <summary>
        /// This key only needs to keep other applications from reading the tokens. The key is stored as plaintext
        /// within the application memory.
        /// </summary>
        private readonly byte[] _cryptographicKey =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public OAuthTokenCache(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
            _basePath = Path.Combine(applicationDirectories.LocalUserData, "Sessions");
        }

        /// <summary>
        /// Returns true only when the file exists and decrypts and deserializes without an
        /// exception. Corrupt padding, a mismatched key or IV, or malformed JSON is logged, and the
        /// method falls through to return false with a default token.
        /// </summary>
        public bool TryRetrieveToken(string authenticationTarget, out OAuthTokenInfo token)
        {
            var cacheFileName = ComputeCacheFileName(authenticationTarget);

            if (_fileSystemProvider.Exists(cacheFileName))
            {
                try
                {
                    using var aes = InitializeAes(authenticationTarget);
                    var decryptor = aes.CreateDecryptor();
                    using var cacheStream = _fileSystemProvider.OpenRead(cacheFileName);
                    using var cryptoStream = new CryptoStream(cacheStream, decryptor, CryptoStreamMode.Read);
                    token = DeserializeToken(cryptoStream);
                    return true;
                }
                catch
                {
                    _logger.LogError($"Unable to successfully retrieve token for '{authenticationTarget}'");
                }
            }

            token = default;
            return false;
        }

        public void RemoveToken(string authenticationTarget)
        {
            var cacheFileName = ComputeCacheFileName(authenticationTarget);
            // Deletion is skipped when no file exists, so removing an unknown target does nothing.
            if (_fileSystemProvider.Exists(cacheFileName))
                _fileSystemProvider.Delete(cacheFileName);
        }

        public void StoreToken(string authenticationTarget, OAuthTokenInfo token)
        {
            var cacheFileName = ComputeCacheFileName(authenticationTarget);
            // The Sessions directory is created here because reading and removing never create it.
            var directoryName = Path.GetDirectoryName(cacheFileName);
            if (!_fileSystemProvider.DirectoryExists(directoryName))
                _fileSystemProvider.CreateDirectory(directoryName);

            using var aes = InitializeAes(authenticationTarget);
            var encryptor = aes.CreateEncryptor();
            // When disposed, CryptoStream also disposes the file stream it wraps.
            using var cryptoStream = new CryptoStream(_fileSystemProvider.OpenWrite(cacheFileName), encryptor, CryptoStreamMode.Write);
            // Using declarations dispose in reverse order. The writer flushes the JSON into the
            // crypto stream first, and the crypto stream then writes its final padded block before
            // the file closes. Swapping these would lose the end of the ciphertext.
            using var streamWriter = new StreamWriter(cryptoStream);
            streamWriter.Write(JsonConvert.SerializeObject(token));
        }

        /// <summary>
        /// Deserializes a token from <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">The stream to deserialize from.</param>
        /// <returns>The deserialized token.</returns>
        private OAuthTokenInfo DeserializeToken(Stream stream)
        {
            using var streamReader = new StreamReader(stream);
            return JsonConvert.DeserializeObject<OAuthTokenInfo>(streamReader.ReadToEnd());
        }

        private Aes InitializeAes(string authenticationTarget)
        {
            var aes = Aes.Create();
            aes.Key = _cryptographicKey;
            // AES blocks are 16 bytes while SHA-1 gives 20, so the hash is cut to its first 16
            // bytes. The IV is therefore fixed per target and reused by every write of that
            // target.
            aes.IV = ComputeAuthenticationTargetHash(authenticationTarget).Take(16).ToArray();
            return aes;
        }

        private string ComputeCacheFileName(string authenticationTarget)
        {
            // BitConverter gives dash-separated uppercase hex. Removing the dashes leaves 40
            // characters for the 20-byte hash; for example, bytes 0A 1B become "0A1B".
            var prefix = BitConverter.ToString(ComputeAuthenticationTargetHash(authenticationTarget)).Replace("-", "");
            return Path.Combine(_basePath, prefix + ".dat");
        }

        private byte[] ComputeAuthenticationTargetHash(string authenticationTarget)
        {
            // Encoding.Unicode hashes the UTF-16 little-endian bytes. Changing this encoding would
            // change every target's file name and IV, leaving earlier files unreadable.
            return Sha1.ComputeHash(Encoding.Unicode.GetBytes(authenticationTarget));
        }
    }
}
