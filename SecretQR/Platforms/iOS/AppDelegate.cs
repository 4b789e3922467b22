/*
 * iOS startup gets its MAUI app from MauiProgram.CreateMauiApp.
 */
using Foundation;

namespace SecretQR;

/// <summary>
/// Exposes this class to the Objective-C runtime as "AppDelegate".
/// </summary>
[Register("AppDelegate")]
public class AppDelegate : Microsoft.Maui.MauiUIApplicationDelegate
{
    protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
    {
        return MauiProgram.CreateMauiApp();
    }
}
