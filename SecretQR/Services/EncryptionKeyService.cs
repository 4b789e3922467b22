/*
 * Keeps the name list and the secure store in step: saving writes the secret and then lists a new
 * name once, and deleting clears both.
 */
using System.Text.Json;
using SecretQR.Shared.Services;

namespace SecretQR.Services;

/// <summary>
/// Each password sits in SecureStorage under its key name; the list of names sits in Preferences.
/// </summary>
public class EncryptionKeyService : IEncryptionKeyService
{
    private const string KeyNamesKey = "encryptionKeyNames";

    /// <summary>
    /// A missing list reads as "[]" and a stored JSON null as an empty list.
    /// </summary>
    public List<string> GetKeyNames() =>
        JsonSerializer.Deserialize<List<string>>(Preferences.Default.Get(KeyNamesKey, "[]")) ?? new();

    public async Task SaveKeyAsync(string keyName, string password)
    {
        await SecureStorage.Default.SetAsync(keyName, password);
        var names = GetKeyNames();
        // Names stay unique, so saving again under a known name only replaces its password.
        if (!names.Contains(keyName))
        {
            names.Add(keyName);
            SaveKeyNames(names);
        }
    }

    /// <summary>
    /// A secret whose name is not in the list is never returned.
    /// </summary>
    public async Task<string?> GetKeyAsync(string keyName) =>
        KeyExists(keyName) ? await SecureStorage.Default.GetAsync(keyName) : null;

    public void DeleteKey(string keyName)
    {
        SecureStorage.Default.Remove(keyName);
        var names = GetKeyNames();
        names.Remove(keyName);
        SaveKeyNames(names);
    }

    public bool KeyExists(string keyName) => GetKeyNames().Contains(keyName);

    private static void SaveKeyNames(List<string> names) =>
        Preferences.Default.Set(KeyNamesKey, JsonSerializer.Serialize(names));
}
