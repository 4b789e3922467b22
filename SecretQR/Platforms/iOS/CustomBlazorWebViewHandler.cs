using System;
using Foundation;
using Microsoft.AspNetCore.Components.WebView.Maui;
using WebKit;
using UIKit;

namespace SecretQR;

/// <summary>
/// Adjusts the WKWebView that the base handler creates for BlazorWebView; only the base's own
/// configuration carries the app scheme handler and the script message bridge that Blazor needs.
/// </summary>
public class CustomBlazorWebViewHandler : BlazorWebViewHandler
{
    protected override WKWebView CreatePlatformView()
    {
        try
        {
            // A configuration is read only at creation. The base builds its view with JavaScript
            // and inline playback on, no user tap needed for media, and its scheme handler and
            // message bridge, so the view comes from it.
            var webView = base.CreatePlatformView();

            // Clear background with Opaque false lets the page background show through instead of
            // a white frame.
            webView.BackgroundColor = UIColor.Clear;
            webView.Opaque = false;

            // Debugging desteği
            if (OperatingSystem.IsIOSVersionAtLeast(16, 4))
            {
                try
                {
                    // Key-value coding sets the inspectable flag at runtime, and a failure here
                    // only skips debugging.
                    webView.SetValueForKey(NSNumber.FromBoolean(true), new NSString("inspectable"));
                }
                catch (Exception)
                {
                    // Inspector desteği bulunmuyor olabilir, normal devam et
                }
            }

            return webView;
        }
        catch (Exception)
        {
            throw;
        }
    }

    protected override void ConnectHandler(WKWebView platformView)
    {
        try
        {
            base.ConnectHandler(platformView);
        }
        catch (Exception)
        {
            throw;
        }
    }
}
