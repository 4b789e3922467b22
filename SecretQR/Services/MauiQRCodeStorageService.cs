/*
 * Every call reads the whole file, and every change rewrites it whole, so the list on disk is the
 * only state and nothing is cached.
 */
using System.Text.Json;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;

namespace SecretQR.Services;

/// <summary>
/// Keeps every entry as JSON in one file under the app data directory.
/// </summary>
public class MauiQRCodeStorageService : IQRCodeStorageService
{
    private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "qrcodes.json");

    public async Task<List<QRCodeEntry>> GetAllAsync()
    {
        // No file yet means no entries, and reading never creates the file.
        if (!File.Exists(FilePath))
        {
            return new();
        }
        await using var stream = File.OpenRead(FilePath);
        return await JsonSerializer.DeserializeAsync<List<QRCodeEntry>>(stream) ?? new();
    }

    public async Task<QRCodeEntry?> GetByIdAsync(string id) =>
        (await GetAllAsync()).FirstOrDefault(e => e.Id == id);

    /// <summary>
    /// Replaces the entry with the same Id, stamping its update time, or adds a new one.
    /// </summary>
    public async Task SaveAsync(QRCodeEntry entry)
    {
        var entries = await GetAllAsync();
        // Entries match on Id; a new Id is appended and keeps the CreatedAt and UpdatedAt set when
        // it was constructed.
        var index = entries.FindIndex(e => e.Id == entry.Id);
        if (index >= 0)
        {
            entry.UpdatedAt = DateTime.Now;
            entries[index] = entry;
        }
        else
        {
            entries.Add(entry);
        }
        await WriteAllAsync(entries);
    }

    public async Task DeleteAsync(string id)
    {
        var entries = await GetAllAsync();
        // An unknown id changes nothing, but the file is still rewritten.
        entries.RemoveAll(e => e.Id == id);
        await WriteAllAsync(entries);
    }

    /// <summary>
    /// Blank groups are dropped and duplicates removed before sorting, so "b", "", "a", "b" gives
    /// ["a", "b"].
    /// </summary>
    public async Task<List<string>> GetGroupNamesAsync() =>
        (await GetAllAsync())
            .Select(e => e.Group)
            .Where(g => !string.IsNullOrWhiteSpace(g))
            .Distinct()
            .Order()
            .ToList();

    public Task ClearAllAsync() => WriteAllAsync(new());

    private static async Task WriteAllAsync(List<QRCodeEntry> entries)
    {
        // On first save the folder may not exist yet; File.Create then truncates any existing
        // file.
        Directory.CreateDirectory(FileSystem.AppDataDirectory);
        await using var stream = File.Create(FilePath);
        await JsonSerializer.SerializeAsync(stream, entries);
    }
}
