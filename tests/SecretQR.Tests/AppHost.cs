using Essentials.StandIns;
using Microsoft.Maui.Hosting;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecretQR.Tests;

/// <summary>
/// The app as MauiProgram builds it, once per test run, over the Essentials stand-ins in a fresh
/// data folder.
/// </summary>
public static class AppHost
{
    public static string DataFolder { get; } = Directory.CreateTempSubdirectory("secretqr-tests").FullName;
    public static string Outbox { get; } = EssentialsStandIns.Install(DataFolder, typeof(MauiProgram).Assembly);
    public static MauiApp App { get; } = MauiProgram.CreateMauiApp();
    public static Window Window { get; } = (Window)App.Services.GetRequiredService<IApplication>().CreateWindow(null!);

    public static T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();
}
