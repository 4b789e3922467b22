/*
 * Exposes read-only strings for platform, model, version string and app version.
 */
namespace SecretQR.Shared.Services;

public interface IDeviceInfoService
{
    string Platform { get; }
    string Model { get; }
    string VersionString { get; }
    string AppVersion { get; }
}
