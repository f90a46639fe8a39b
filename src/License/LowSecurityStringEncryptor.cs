using System.Security.Cryptography;
using System.Text;

namespace Eltador.License;

/// <summary>
/// Keeps a stored string (the proxy password) from being read at a glance: AES with a key fixed in
/// the program, so it is no protection against anyone who has the program.
/// </summary>
public static class LowSecurityStringEncryptor
{
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Eltador.LowSecurityStringEncryptor"));

    /// <summary>
    /// Base64 of a random IV followed by the cipher text.
    /// </summary>
    public static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        return Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)]);
    }

    /// <summary>
    /// Throws a FormatException or CryptographicException for text that Encrypt did not make.
    /// </summary>
    public static string Decrypt(string encrypted)
    {
        var data = Convert.FromBase64String(encrypted);
        using var aes = Aes.Create();
        aes.Key = Key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }
}
