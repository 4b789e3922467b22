/*
 * Reports the platform, device model, OS version and app version as strings, read from Essentials
 * on each access.
 */
using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class MauiDeviceInfoService : IDeviceInfoService
{
    public string Platform => DeviceInfo.Current.Platform.ToString();
    public string Model => DeviceInfo.Current.Model;
    public string VersionString => DeviceInfo.Current.VersionString;
    public string AppVersion => AppInfo.Current.VersionString;
}
