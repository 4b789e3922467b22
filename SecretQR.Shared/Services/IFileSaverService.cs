/*
 * Declares saving bytes under a file name and MIME type, then sharing.
 */
namespace SecretQR.Shared.Services;

public interface IFileSaverService
{
    Task SaveAndShareAsync(string fileName, byte[] data, string mimeType, string title);
}
