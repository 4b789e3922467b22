using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class MauiFileSaverService : IFileSaverService
{
    /// <summary>
    /// The file goes to the cache directory, then to the share sheet.
    /// </summary>
    public async Task SaveAndShareAsync(string fileName, byte[] data, string mimeType, string title)
    {
        var path = Path.Combine(FileSystem.CacheDirectory, fileName);
        await File.WriteAllBytesAsync(path, data);
        await Share.Default.RequestAsync(new ShareFileRequest { Title = title, File = new ShareFile(path, mimeType) });
    }
}
