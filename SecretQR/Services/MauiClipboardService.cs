/*
 * Passes text straight to the device clipboard through Essentials.
 */
using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class MauiClipboardService : IClipboardService
{
    public Task SetTextAsync(string text) => Clipboard.Default.SetTextAsync(text);
}
