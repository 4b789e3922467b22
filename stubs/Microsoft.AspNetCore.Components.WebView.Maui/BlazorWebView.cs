// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package, which is not served here.
// It holds what MainPage and MauiProgram use: the BlazorWebView view with its host page and root
// components, the event-argument types, and AddMauiBlazorWebView, which hands on to the served
// AddBlazorWebView. On a device the package's platform handler shows the view; on this machine the
// start program in stubs/SecretQR.Host reads HostPage and RootComponents and does that part.
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        public string? HostPage { get; set; }

        public RootComponentsCollection RootComponents { get; } = new();

        public event EventHandler<BlazorWebViewInitializingEventArgs>? BlazorWebViewInitializing;
        public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;
#pragma warning disable CS0067 // raised where a platform view follows links; the browser here does that itself
        public event EventHandler<UrlLoadingEventArgs>? UrlLoading;
#pragma warning restore CS0067

        /// <summary>
        /// Raised by whatever shows the view, as the platform handlers do.
        /// </summary>
        public void NotifyInitializing() => BlazorWebViewInitializing?.Invoke(this, new());
        public void NotifyInitialized(object webView) => BlazorWebViewInitialized?.Invoke(this, new() { WebView = webView });
    }

    public class RootComponentsCollection : List<RootComponent>
    {
    }

    public class RootComponent
    {
        public string? Selector { get; set; }
        public Type? ComponentType { get; set; }
    }
}

namespace Microsoft.AspNetCore.Components.WebView
{
    public class BlazorWebViewInitializingEventArgs : EventArgs
    {
    }

    public class BlazorWebViewInitializedEventArgs : EventArgs
    {
        public object? WebView { get; init; }
    }

    public class UrlLoadingEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) =>
            services.AddBlazorWebView();
    }
}
