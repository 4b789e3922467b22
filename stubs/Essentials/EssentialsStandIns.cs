// Stand-ins for MAUI Essentials on this machine, which has no phone: on plain net10.0 every
// Essentials API throws. Install puts these behind Essentials' own static seams (the internal
// SetDefault / SetCurrent methods), so the app's services run unchanged over a data folder:
// preferences and secure storage as JSON files, app-data and cache folders, and an outbox folder
// that receives what the app shares, mails and opens.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace Essentials.StandIns;

public static class EssentialsStandIns
{
    /// <summary>
    /// Installs every stand-in over dataFolder and sets a dispatcher; appAssembly gives the app
    /// version. Returns the outbox folder.
    /// </summary>
    public static string Install(string dataFolder, Assembly appAssembly)
    {
        var outbox = Path.Combine(dataFolder, "outbox");
        Directory.CreateDirectory(outbox);

        SetSeam(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataFolder, "preferences.json")));
        SetSeam(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(dataFolder, "secure-storage.json")));
        SetSeam(typeof(FileSystem), "SetCurrent", new FolderFileSystem(dataFolder));
        SetSeam(typeof(Clipboard), "SetDefault", new MemoryClipboard());
        SetSeam(typeof(Share), "SetDefault", new OutboxShare(outbox));
        SetSeam(typeof(Email), "SetDefault", new OutboxEmail(outbox));
        SetSeam(typeof(Launcher), "SetDefault", new OutboxLauncher(outbox));
        SetSeam(typeof(DeviceInfo), "SetCurrent", new MachineDeviceInfo());
        SetSeam(typeof(AppInfo), "SetCurrent", new AssemblyAppInfo(appAssembly));
        DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
        return outbox;
    }

    private static void SetSeam(Type essentials, string method, object implementation) =>
        essentials.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);
}
