/*
 * Shares text through the platform share sheet and claims support on every platform.
 */
using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class MauiShareService : IShareService
{
    public bool IsSupported => true;

    public Task ShareTextAsync(string text, string title) =>
        Share.Default.RequestAsync(new ShareTextRequest { Text = text, Title = title });
}
