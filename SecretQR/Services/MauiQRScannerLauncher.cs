using SecretQR.Pages;
using SecretQR.Shared.Services;

namespace SecretQR.Services;

/// <summary>
/// Shows the camera scanner as a modal page; the page reports codes through QRScannerService and
/// pops itself.
/// </summary>
public class MauiQRScannerLauncher : IQRScannerLauncher
{
    private readonly IServiceProvider _services;

    public MauiQRScannerLauncher(IServiceProvider services)
    {
        _services = services;
    }

    public bool IsSupported =>
        DeviceInfo.Current.Platform == DevicePlatform.Android || DeviceInfo.Current.Platform == DevicePlatform.iOS;

    public Task LaunchScannerAsync() =>
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                await page.Navigation.PushModalAsync(_services.GetRequiredService<QRScannerPage>());
            }
        });
}
