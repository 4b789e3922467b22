/*
 * Renders the Gallery, Configuration, Encryption and Reader pages and MainLayout through bUnit
 * over the app's services. It checks the PDF export and group filter, key and settings handling
 * with a language restart, encryption errors, a decrypted scan, and the biometric gate. Shared
 * singletons that a test changes, namely the language, the sound preference and the biometric
 * setting, are put back in finally blocks.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using SecretQR.Shared.Components.Layout;
using SecretQR.Shared.Components.Pages;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;

namespace SecretQR.Tests;

public class PageTests : PageTestBase
{
    [Fact]
    public async Task Gallery_ExportsAPdf_AndTheGroupFilterNarrowsTheCards()
    {
        await Storage.SaveAsync(new QRCodeEntry { Name = "A1", Text = "a", Group = "A" });
        await Storage.SaveAsync(new QRCodeEntry { Name = "B1", Text = "b", Group = "B" });
        var cut = Render<Gallery>();
        cut.WaitForElement(".card.h-100");

        await Button(cut, "Export PDF").ClickAsync(new MouseEventArgs());
        // Only the file's leading "%PDF" marker is checked, from the newest matching outbox file.
        Assert.StartsWith("%PDF", await File.ReadAllTextAsync(OutboxFiles("*_SecretQR_Gallery_*.pdf").Last()));

        Assert.Equal(2, cut.FindAll(".card.h-100").Count);
        // Choosing group B leaves only the card of B1.
        cut.Find("select").Change("B");
        Assert.Equal(["B1"], cut.FindAll(".card-title").Select(t => t.TextContent));
    }

    [Fact]
    public async Task Configuration_AddsAKey_KeepsItWhileUsed_SavesSettings_AndRestartsInJapanese()
    {
        // The window is captured so that the test can see whether a language change replaces its
        // page.
        var window = AppHost.Window;
        var cut = Render<Configuration>();
        cut.Find("input[type=password]").Input("pw");
        await Button(cut, "Add key").ClickAsync(new MouseEventArgs());
        Assert.Equal("pw", await Keys.GetKeyAsync(KeyName));

        // An entry that uses the key makes the deletion refused: the page reports the count, and
        // the key stays.
        await Storage.SaveAsync(new QRCodeEntry { Name = "Locked", Text = "l", EncryptionKeyName = KeyName });
        Button(cut, "Delete key").Click();
        await Button(cut, "Yes").ClickAsync(new MouseEventArgs());
        Assert.Contains("1 saved QR codes use it", cut.Markup);
        Assert.True(Keys.KeyExists(KeyName));

        cut.Find("#soundSwitch").Change(false);
        await Button(cut, "Save").ClickAsync(new MouseEventArgs());
        // The default of true means the assertion passes only if false was actually saved.
        Assert.False(AppHost.Get<IPreferencesService>().Get("playSoundOnScan", true));

        var before = window.Page;
        cut.Find("select").Change("ja-JP");
        try
        {
            await Button(cut, "Save").ClickAsync(new MouseEventArgs());
            // Saving a new language is expected to give the window a new MainPage, and NavMenu
            // renders in Japanese.
            Assert.NotSame(before, window.Page);
            Assert.IsType<MainPage>(window.Page);
            Assert.Contains("QR作成", Render<NavMenu>().Markup);
        }
        finally
        {
            // The language is reset without raising its event, and the sound is switched back on
            // for later tests.
            AppHost.Get<ILocalizationService>().SetLanguage("en-US", notifyChanged: false);
            AppHost.Get<IPreferencesService>().Set("playSoundOnScan", true);
        }
    }

    [Fact]
    public async Task Encryption_RoundTrips_AndTellsWrongPasswordFromBadBase64()
    {
        var cut = Render<Encryption>();
        // The password is set with Change, not Input.
        cut.Find("#password").Change("pw");
        cut.Find("#plainText").Input("hello");
        await Button(cut, "Encrypt").ClickAsync(new MouseEventArgs());
        // No ciphertext is typed here, yet decrypting gives "hello", so this button carries the
        // encrypted text over to the decrypt side.
        Button(cut, "Move to decrypt").Click();
        await Button(cut, "Decrypt").ClickAsync(new MouseEventArgs());
        Assert.Contains("Decrypted.", cut.Markup);
        Assert.Contains(">hello<", cut.Markup);

        cut.Find("#cipherText").Input(HelloUnderPw);
        cut.Find("#password").Change("wrong");
        await Button(cut, "Decrypt").ClickAsync(new MouseEventArgs());
        Assert.Contains("The password is wrong", cut.Markup);

        // Text that is not Base64 gives a different message from a wrong password.
        cut.Find("#cipherText").Input("not base64!");
        await Button(cut, "Decrypt").ClickAsync(new MouseEventArgs());
        Assert.Contains("not valid Base64", cut.Markup);
    }

    [Fact]
    public async Task Reader_ShowsADecryptedScanWithItsNameAndHistory_AndCopiesIt()
    {
        await Keys.SaveKeyAsync(KeyName, "pw");
        var cipher = AesEncryptionHelper.Encrypt("code 1234", "pw");
        await Storage.SaveAsync(new QRCodeEntry { Name = "Door", Text = "code 1234", EncryptedText = cipher, EncryptionKeyName = KeyName });
        var cut = Render<Reader>();
        // The test waits for a second render, after the page's first load, before the scan is
        // sent.
        cut.WaitForState(() => cut.RenderCount > 1);

        // The scanned ciphertext is expected to be decrypted with the saved key and matched to the
        // entry "Door" for the badge and the history list.
        AppHost.Get<QRScannerService>().NotifyQRCodeScanned(cipher);

        cut.WaitForAssertion(() => Assert.Contains("code 1234", cut.Find("p.font-monospace").TextContent));
        Assert.Contains("Door", cut.Find(".badge.bg-primary").TextContent);
        Assert.Contains("code 1234", cut.Find(".list-group-item").TextContent);
        await Button(cut, "Copy").ClickAsync(new MouseEventArgs());
        Assert.Equal("code 1234", await Clipboard.Default.GetTextAsync());
    }

    [Fact]
    public async Task MainLayout_HidesThePagesUntilBiometricSignInSucceeds_AndOffersARetry()
    {
        var sensor = new FakeBiometric();
        // The fake sensor is registered in bUnit's container, which takes precedence over the
        // app's service.
        Services.AddSingleton<IBiometricAuthService>(sensor);
        var settings = AppHost.Get<IBiometricSettingsService>();
        settings.IsBiometricAuthEnabled = true;
        try
        {
            var check = new TaskCompletionSource<bool>();
            // While this task is pending, the availability check waits and the page body stays
            // hidden.
            sensor.Available = check.Task;
            var cut = Render<MainLayout>(p => p.Add(l => l.Body, "<p id=\"page\">page</p>"));
            Assert.Empty(cut.FindAll("#page"));
            check.SetResult(true);
            cut.WaitForAssertion(() => Assert.Contains("再試行", cut.Find(".biometric-gate .btn-primary").TextContent));
            // A failed attempt shows the sensor's message next to the retry button.
            Assert.Contains("no match", cut.Markup);
            Assert.Empty(cut.FindAll("#page"));

            sensor.Succeeds = true;
            await cut.Find(".biometric-gate .btn-primary").ClickAsync(new MouseEventArgs());
            cut.WaitForElement("#page");

            // A faulted availability check shows its exception message in the gate and keeps the
            // page hidden.
            sensor.Available = Task.FromException<bool>(new InvalidOperationException("no sensor"));
            cut = Render<MainLayout>(p => p.Add(l => l.Body, "<p id=\"page\">page</p>"));
            Assert.Contains("no sensor", cut.Find(".biometric-gate").TextContent);
            Assert.Empty(cut.FindAll("#page"));
        }
        finally
        {
            settings.IsBiometricAuthEnabled = false;
        }
    }

    /// <summary>
    /// Available decides when and whether the availability check completes; AuthenticateAsync
    /// reports "no match" unless Succeeds is set.
    /// </summary>
    private sealed class FakeBiometric : IBiometricAuthService
    {
        public bool Succeeds { get; set; }
        public Task<bool> Available { get; set; } = Task.FromResult(true);

        public Task<bool> IsBiometricAvailableAsync() => Available;

        public Task<BiometricAuthResult> AuthenticateAsync(string reason) =>
            Task.FromResult(new BiometricAuthResult { IsAuthenticated = Succeeds, ErrorMessage = Succeeds ? null : "no match" });
    }
}
