/*
 * Gives Android its launcher activity, the one on which the shared MAUI app runs.
 */
using Android.App;
using Android.Content.PM;

namespace SecretQR;

/// <summary>
/// SingleTop reuses the running activity, and the listed configuration changes reach it without
/// Android recreating it.
/// </summary>
[Activity(Theme = "@style/Maui.MainTheme.NoActionBar", MainLauncher = true, LaunchMode = LaunchMode.SingleTop,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode |
        ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
