/*
 * Declares async string encryption and decryption, each keyed by a caller-supplied password.
 */
namespace SecretQR.Shared.Services;

public interface IAesEncryptionService
{
    Task<string> EncryptAsync(string plainText, string password);
    Task<string> DecryptAsync(string cipherTextBase64, string password);
}
