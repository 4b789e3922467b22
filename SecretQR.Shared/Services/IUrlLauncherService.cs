/*
 * Declares one asynchronous operation that opens a given URL string.
 */
namespace SecretQR.Shared.Services;

public interface IUrlLauncherService
{
    Task OpenAsync(string url);
}
