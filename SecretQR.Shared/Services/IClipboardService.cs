/*
 * Declares a single asynchronous operation that places text on the clipboard.
 */
namespace SecretQR.Shared.Services;

public interface IClipboardService
{
    Task SetTextAsync(string text);
}
