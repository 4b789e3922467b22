// Stand-ins for Essentials' DeviceInfo, AppInfo and the main-thread dispatcher on this machine,
// which has no phone: the platform is "Linux", the model and OS version are this machine's, and
// the app version is the app assembly's. Work sent to the main thread runs where it is sent.
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace Essentials.StandIns;

internal class MachineDeviceInfo : IDeviceInfo
{
    private const string ModelFile = "/sys/devices/virtual/dmi/id/product_name";

    public string Model { get; } = File.Exists(ModelFile) ? File.ReadAllText(ModelFile).Trim() : Environment.MachineName;
    public string Manufacturer => "";
    public string Name => Environment.MachineName;
    public string VersionString => RuntimeInformation.OSDescription;
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.Create("Linux");
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

internal class AssemblyAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => app.GetName().Name!;
    public string Name => app.GetName().Name!;
    public string VersionString => Version.ToString();
    public Version Version => app.GetName().Version!;
    public string BuildString => Version.Build.ToString();
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    public void ShowSettingsUI() { }
}

internal class InlineDispatcherProvider : IDispatcherProvider
{
    private readonly InlineDispatcher _dispatcher = new();

    public IDispatcher GetForCurrentThread() => _dispatcher;
}

internal class InlineDispatcher : IDispatcher
{
    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timers on this stand-in dispatcher.");
}
