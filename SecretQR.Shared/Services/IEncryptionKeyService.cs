/*
 * Declares a store of passwords by key name, with list, save, fetch, delete and existence checks.
 */
namespace SecretQR.Shared.Services;

public interface IEncryptionKeyService
{
    List<string> GetKeyNames();
    Task SaveKeyAsync(string keyName, string password);
    Task<string?> GetKeyAsync(string keyName);
    void DeleteKey(string keyName);
    bool KeyExists(string keyName);
}
