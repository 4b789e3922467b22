/*
 * Password-based AES-256-CBC with PKCS7 padding. Encrypt draws a fresh 32-byte salt, derives a key
 * with PBKDF2-SHA256 at 100,000 iterations and generates a random IV. It returns Base64 of salt,
 * IV and ciphertext, in that order. Decrypt reads that same layout with the same constants, so
 * changing any constant breaks decryption of earlier output.
 */
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Versioning;

namespace SecretQR.Shared.Services;

[UnsupportedOSPlatform("browser")]
public static class AesEncryptionHelper
{
    private const int KeySize = 256;
    private const int BlockSize = 128;
    private const int SaltSize = 32;
    private const int Iterations = 100_000;

    public static string Encrypt(string plainText, string password)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        // SaltSize doubles as the output length, giving 32 bytes to match the 256-bit KeySize.
        var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, SaltSize);

        using var aes = Aes.Create();
        aes.KeySize = KeySize;
        aes.BlockSize = BlockSize;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.Key = key;
        aes.GenerateIV();

        using var encryptor = aes.CreateEncryptor();
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        // For example, a 5-byte UTF-8 plaintext pads to one 16-byte block, so the result is 32 +
        // 16 + 16 = 64 bytes before Base64.
        var result = new byte[salt.Length + aes.IV.Length + cipherBytes.Length];
        Buffer.BlockCopy(salt, 0, result, 0, salt.Length);
        Buffer.BlockCopy(aes.IV, 0, result, salt.Length, aes.IV.Length);
        Buffer.BlockCopy(cipherBytes, 0, result, salt.Length + aes.IV.Length, cipherBytes.Length);

        return Convert.ToBase64String(result);
    }

    public static string Decrypt(string cipherTextBase64, string password)
    {
        var combined = Convert.FromBase64String(cipherTextBase64);
        const int ivSize = 16;
        // 64 bytes is the shortest possible output: salt, IV and one padded block. Shorter input
        // throws ArgumentException, and non-Base64 input has already thrown FormatException above.
        if (combined.Length < SaltSize + ivSize + 16)
            throw new ArgumentException("暗号化データが短すぎます。");

        var salt = new byte[SaltSize];
        var iv = new byte[ivSize];
        var cipherBytes = new byte[combined.Length - SaltSize - ivSize];

        Buffer.BlockCopy(combined, 0, salt, 0, SaltSize);
        Buffer.BlockCopy(combined, SaltSize, iv, 0, ivSize);
        Buffer.BlockCopy(combined, SaltSize + ivSize, cipherBytes, 0, cipherBytes.Length);

        var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, SaltSize);

        using var aes = Aes.Create();
        aes.KeySize = KeySize;
        aes.BlockSize = BlockSize;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.Key = key;
        aes.IV = iv;

        using var decryptor = aes.CreateDecryptor();
        var plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
        return Encoding.UTF8.GetString(plainBytes);
    }
}
