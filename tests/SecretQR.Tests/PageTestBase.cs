using Bunit;
using Microsoft.AspNetCore.Components;
using SecretQR.Shared.Services;

namespace SecretQR.Tests;

/// <summary>
/// Renders the pages over the services of MauiProgram.CreateMauiApp(), starting each test with no
/// saved codes and no keys.
/// </summary>
public abstract class PageTestBase : BunitContext
{
    public const string KeyName = "SecretQR_AES256";

    /// <summary>
    /// "hello" encrypted with "pw"; its padding fails under the password "wrong", so that case
    /// never decrypts by chance.
    /// </summary>
    public const string HelloUnderPw = "O6I9o7mWdIvhPqH6xmNb9NQPYolHu9zEobllDJrnwGWnQ79Ow488LIU9RlUessjskqIhq8+PfSHB+5k9rdM04Q==";

    protected PageTestBase()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The first page of a cold test run can wait more than bUnit's default second for the
        // thread pool, and the biometric gate waits 0.8 s before it asks the sensor; a page that
        // renders in time is not slowed by the longer limit.
        DefaultWaitTimeout = TimeSpan.FromSeconds(5);
        Services.AddFallbackServiceProvider(AppHost.App.Services);
        Storage.ClearAllAsync().GetAwaiter().GetResult();
        Keys.GetKeyNames().ForEach(Keys.DeleteKey);
    }

    protected static IQRCodeStorageService Storage => AppHost.Get<IQRCodeStorageService>();
    protected static IEncryptionKeyService Keys => AppHost.Get<IEncryptionKeyService>();

    protected static AngleSharp.Dom.IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.FindAll("button").Single(b => b.TextContent.Trim() == text);

    /// <summary>
    /// The outbox files in name order; each name starts with its time stamp, so the last is the newest.
    /// </summary>
    protected static string[] OutboxFiles(string pattern) =>
        Directory.GetFiles(AppHost.Outbox, pattern).Order(StringComparer.Ordinal).ToArray();
}
