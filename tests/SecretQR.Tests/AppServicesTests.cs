using SecretQR.Pages;
using SecretQR.Services;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;

namespace SecretQR.Tests;

public class AppServicesTests
{
    [Fact]
    public void CreateMauiApp_ResolvesEveryRegisteredService()
    {
        Type[] registered =
        [
            typeof(QRScannerService), typeof(QRScannerPage), typeof(LocalizationService), typeof(ILocalizationService),
            typeof(EncryptionKeyService), typeof(IEncryptionKeyService), typeof(IBiometricAuthService),
            typeof(BiometricSettingsService), typeof(IBiometricSettingsService), typeof(IClipboardService),
            typeof(IDeviceInfoService), typeof(IPreferencesService), typeof(IQRScannerLauncher), typeof(IShareService),
            typeof(IEmailService), typeof(IUrlLauncherService), typeof(IQRCodeStorageService), typeof(IAppRestartService),
            typeof(IFileSaverService), typeof(IAesEncryptionService)
        ];

        // GetService gives null for a type that is not registered, and Assert.All reports every
        // type that fails, not only the first.
        Assert.All(registered, type => Assert.NotNull(AppHost.App.Services.GetService(type)));
    }

    [Fact]
    public async Task Storage_KeepsEntriesAcrossInstances_ReplacesById_ListsGroups_Clears()
    {
        var storage = AppHost.Get<IQRCodeStorageService>();
        // The storage is shared with other tests, so the test clears it before counting entries.
        await storage.ClearAllAsync();
        var first = new QRCodeEntry { Name = "one", Text = "1", Group = "work" };
        await storage.SaveAsync(first);
        // This entry's whitespace-only group is expected to appear nowhere among the group names,
        // and "work" is expected only once although two entries carry it.
        await storage.SaveAsync(new QRCodeEntry { Name = "two", Text = "2", Group = " " });
        await storage.SaveAsync(new QRCodeEntry { Name = "three", Text = "3", Group = "work" });
        // Saving with an existing Id replaces that entry in its place: "one again" is expected
        // first, where "one" stood.
        await storage.SaveAsync(new QRCodeEntry { Id = first.Id, Name = "one again", Text = "1", Group = "home" });

        // A newly built MauiQRCodeStorageService is expected to list what the resolved instance
        // saved.
        var reopened = new MauiQRCodeStorageService();
        Assert.Equal(["one again", "two", "three"], (await reopened.GetAllAsync()).Select(e => e.Name));
        Assert.Equal("one again", (await reopened.GetByIdAsync(first.Id))?.Name);
        Assert.Equal(["home", "work"], await reopened.GetGroupNamesAsync());

        await reopened.DeleteAsync(first.Id);
        // A delete through the second instance shows in the first: three entries less one gives 2.
        Assert.Equal(2, (await storage.GetAllAsync()).Count);
        await storage.ClearAllAsync();
        Assert.Empty(await reopened.GetAllAsync());
    }

    [Fact]
    public async Task Keys_SaveReadAndDelete()
    {
        var keys = AppHost.Get<IEncryptionKeyService>();

        await keys.SaveKeyAsync("k1", "secret");
        Assert.True(keys.KeyExists("k1"));
        Assert.Contains("k1", keys.GetKeyNames());
        Assert.Equal("secret", await keys.GetKeyAsync("k1"));

        keys.DeleteKey("k1");
        Assert.False(keys.KeyExists("k1"));
        Assert.Null(await keys.GetKeyAsync("k1"));
        // The key is expected to be gone from SecureStorage under its own name as well.
        Assert.Null(await SecureStorage.Default.GetAsync("k1"));
    }

    [Fact]
    public void Localization_PersistsTheLanguage_AndRaisesItsEvent()
    {
        var localization = AppHost.Get<ILocalizationService>();
        var raised = 0;
        localization.LanguageChanged += () => raised++;

        localization.SetLanguage("ja-JP");
        // A fresh service reads back the persisted language in Initialize.
        var restarted = new LocalizationService();
        restarted.Initialize();

        Assert.Equal(1, raised);
        Assert.Equal("ja-JP", restarted.CurrentLanguage);
        Assert.Equal("ja-JP", System.Globalization.CultureInfo.CurrentUICulture.Name);
        // The handler added above stays on the shared singleton, so the language is reset without
        // raising the event.
        localization.SetLanguage("en-US", notifyChanged: false);
    }

    [Fact]
    public async Task FileSaver_HandsTheFileToTheOutbox()
    {
        await AppHost.Get<IFileSaverService>().SaveAndShareAsync("report.pdf", [1, 2, 3], "application/pdf", "Report");

        // Single fails if any other file ending in _report.pdf is already in the outbox.
        var shared = Directory.GetFiles(AppHost.Outbox, "*_report.pdf").Single();
        Assert.Equal([1, 2, 3], await File.ReadAllBytesAsync(shared));
    }
}
