/*
 * Wraps the synchronous AES helper in already-completed tasks, so the work runs on the caller's
 * thread and helper exceptions are thrown by the call itself.
 */
using System.Runtime.Versioning;

namespace SecretQR.Shared.Services;

[UnsupportedOSPlatform("browser")]
public class DefaultAesEncryptionService : IAesEncryptionService
{
    public Task<string> EncryptAsync(string plainText, string password) =>
        Task.FromResult(AesEncryptionHelper.Encrypt(plainText, password));

    public Task<string> DecryptAsync(string cipherTextBase64, string password) =>
        Task.FromResult(AesEncryptionHelper.Decrypt(cipherTextBase64, password));
}
