using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class MauiUrlLauncherService : IUrlLauncherService
{
    /// <summary>
    /// new Uri throws when the string is not a well-formed URI.
    /// </summary>
    public Task OpenAsync(string url) => Launcher.Default.OpenAsync(new Uri(url));
}
