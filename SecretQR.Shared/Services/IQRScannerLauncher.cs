/*
 * Declares starting a scanner asynchronously, with a flag reporting platform support.
 */
namespace SecretQR.Shared.Services;

public interface IQRScannerLauncher
{
    Task LaunchScannerAsync();
    bool IsSupported { get; }
}
