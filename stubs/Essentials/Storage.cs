// Stand-ins for Essentials' Preferences, SecureStorage and FileSystem on this machine, which has
// no phone: JSON files and folders inside the data folder given to EssentialsStandIns.Install.
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Essentials.StandIns;

/// <summary>
/// A JSON object of key and value, read and written whole on each call.
/// </summary>
internal class JsonFile(string path)
{
    private readonly object _gate = new();

    public T Read<T>(string key, T defaultValue)
    {
        lock (_gate)
        {
            return Load().TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;
        }
    }

    public void Write<T>(string key, T value) => Update(values => values[key] = JsonSerializer.SerializeToElement(value));

    public bool Remove(string key)
    {
        var removed = false;
        Update(values => removed = values.Remove(key));
        return removed;
    }

    public void Clear() => Update(values => values.Clear());

    public bool Contains(string key)
    {
        lock (_gate)
        {
            return Load().ContainsKey(key);
        }
    }

    private void Update(Action<Dictionary<string, JsonElement>> change)
    {
        lock (_gate)
        {
            var values = Load();
            change(values);
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }

    private Dictionary<string, JsonElement> Load() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))! : new();
}

internal class FilePreferences(string path) : IPreferences
{
    private readonly JsonFile _file = new(path);

    // The app names no shared containers, so every key lives in the one file.
    public bool ContainsKey(string key, string? sharedName = null) => _file.Contains(key);
    public void Remove(string key, string? sharedName = null) => _file.Remove(key);
    public void Clear(string? sharedName = null) => _file.Clear();
    public void Set<T>(string key, T value, string? sharedName = null) => _file.Write(key, value);
    public T Get<T>(string key, T defaultValue, string? sharedName = null) => _file.Read(key, defaultValue);
}

/// <summary>
/// Values are kept as plain JSON text, whereas Essentials keeps them in the platform keychain or
/// keystore.
/// </summary>
internal class FileSecureStorage(string path) : ISecureStorage
{
    private readonly JsonFile _file = new(path);

    public Task<string?> GetAsync(string key) => Task.FromResult(_file.Read<string?>(key, null));
    public Task SetAsync(string key, string value)
    {
        _file.Write(key, value);
        return Task.CompletedTask;
    }
    public bool Remove(string key) => _file.Remove(key);
    public void RemoveAll() => _file.Clear();
}

internal class FolderFileSystem(string dataFolder) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "app-data")).FullName;
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
