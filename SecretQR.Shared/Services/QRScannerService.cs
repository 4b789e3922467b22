/*
 * Relays scan results to QRCodeScanned subscribers whenever NotifyQRCodeScanned is called.
 */
namespace SecretQR.Shared.Services;

public class QRScannerService
{
    public event EventHandler<string>? QRCodeScanned;

    public void NotifyQRCodeScanned(string result)
    {
        // The null-conditional call makes notifying with no subscribers a no-op.
        QRCodeScanned?.Invoke(this, result);
    }
}
