// Stands in for the phone's platform host on this machine, which has no phone and no MAUI
// workload. It does the platform's part and no more: installs the Essentials stand-ins over a
// data folder, calls MauiProgram.CreateMauiApp(), creates the app's window as the platform does,
// and shows the window's BlazorWebView in any browser at a 127.0.0.1 URL through BrowserWebView.
// Settings: --Url (default http://127.0.0.1:5080) and --DataFolder (default secretqr-data).
using Essentials.StandIns;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SecretQR;
using SecretQR.Host;

var builder = WebApplication.CreateBuilder(args);
var url = builder.Configuration["Url"] ?? "http://127.0.0.1:5080";
var dataFolder = Path.GetFullPath(builder.Configuration["DataFolder"] ?? "secretqr-data");
builder.WebHost.UseUrls(url);
builder.WebHost.UseSetting(WebHostDefaults.StaticWebAssetsKey,
    Path.Combine(AppContext.BaseDirectory, "SecretQR.staticwebassets.runtime.json"));
builder.WebHost.UseStaticWebAssets();
var web = builder.Build();

var outbox = EssentialsStandIns.Install(dataFolder, typeof(MauiProgram).Assembly);
var mauiApp = MauiProgram.CreateMauiApp();
var window = (Window)mauiApp.Services.GetRequiredService<IApplication>().CreateWindow(null!);

var webView = new BrowserWebView(mauiApp.Services, web.Environment.WebRootFileProvider);
await webView.ShowAsync(window.Page!);
// A restart gives the window a new MainPage; its web view replaces the old one and the browser
// reloads.
window.PropertyChanged += async (_, e) =>
{
    if (e.PropertyName == nameof(Window.Page))
    {
        await webView.ShowAsync(window.Page!);
    }
};

web.UseWebSockets();
web.Run(webView.HandleAsync);
await web.StartAsync();
Console.WriteLine($"Secret QR: open {url}");
Console.WriteLine($"Outbox (shared files, mails, opened links): {outbox}");
await web.WaitForShutdownAsync();
