/*
 * Code-behind for the root page that shows QR scan results. Scans are started through the scanner
 * launcher, and each result arrives as an event from the scanner service, which is subscribed in
 * OnInitializedAsync and detached in Dispose. Each scanned string is tried against the stored keys
 * for decryption, then matched against saved entries by its raw text. It is kept both as the
 * latest result and at the front of the history. Saved entries load only once, at initialization,
 * so entries added later are not matched while this page instance lives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SecretQR.Shared.Localization;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;

namespace SecretQR.Shared.Components.Pages;

[Route("/")]
public partial class Reader : IDisposable
{
    [Inject] private IQRCodeStorageService StorageSvc { get; set; } = null!;
    [Inject] private IClipboardService Clipboard { get; set; } = null!;
    [Inject] private IUrlLauncherService UrlLauncher { get; set; } = null!;
    [Inject] private IAesEncryptionService AesSvc { get; set; } = null!;
    [Inject] private IEncryptionKeyService EncKeySvc { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IQRScannerLauncher ScannerLauncher { get; set; } = null!;
    [Inject] private QRScannerService ScannerService { get; set; } = null!;

    private string lastScannedResult = "";
    private string lastRawResult = "";
    private string lastMatchedName = "";
    private bool lastWasDecrypted;
    private DateTime lastScannedTime;
    private bool copied;
    private bool showPulse;

    private List<ScanHistoryItem> scanHistory = new();
    private List<QRCodeEntry> savedEntries = new();

    private class ScanHistoryItem
    {
        public string DisplayResult { get; set; } = string.Empty;
        public string RawResult { get; set; } = string.Empty;
        public string MatchedName { get; set; } = string.Empty;
        public bool WasDecrypted { get; set; }
        public DateTime Time { get; set; }
    }

    protected override async Task OnInitializedAsync()
    {
        // The handler is attached before the await below, so a scan that arrives while entries are
        // still loading is matched against the empty list and gets no name.
        ScannerService.QRCodeScanned += OnQRCodeScanned;
        savedEntries = await StorageSvc.GetAllAsync();
    }

    private void OnQRCodeScanned(object? sender, string result)
    {
        // All field updates and StateHasChanged calls go through InvokeAsync so that they run on
        // the component's dispatcher, whatever thread raises the event.
        InvokeAsync(async () =>
        {
            var (decrypted, raw, wasEncrypted) = await TryDecrypt(result);
            // Matching uses the scanned text rather than the decrypted one, because encrypted
            // entries are compared by their ciphertext.
            var matchedName = FindEntryName(result);
            lastScannedResult = decrypted;
            lastRawResult = raw;
            lastWasDecrypted = wasEncrypted;
            lastMatchedName = matchedName;
            lastScannedTime = DateTime.Now;
            copied = false;
            showPulse = true;
            scanHistory.Insert(0, new ScanHistoryItem
            {
                DisplayResult = decrypted,
                RawResult = raw,
                WasDecrypted = wasEncrypted,
                MatchedName = matchedName,
                Time = lastScannedTime
            });
            StateHasChanged();
            // The pulse is cleared 1.5 seconds after each scan, so a second scan inside that
            // window has its pulse cleared early by the first scan's delay.
            await Task.Delay(1500);
            showPulse = false;
            StateHasChanged();
        });
    }

    private string FindEntryName(string scannedRaw)
    {
        // An entry with EncryptedText matches only by that ciphertext; entries without it match by
        // Text. The first match in stored order wins, and no match gives an empty name.
        var entry = savedEntries.FirstOrDefault(e =>
            (!string.IsNullOrEmpty(e.EncryptedText) && e.EncryptedText == scannedRaw) ||
            (string.IsNullOrEmpty(e.EncryptedText) && e.Text == scannedRaw));
        return entry?.Name ?? string.Empty;
    }

    /// <summary>
    /// 登録済み鍵で復号を試みる。
    /// </summary>
    private async Task<(string Decrypted, string Raw, bool WasEncrypted)> TryDecrypt(string scannedText)
    {
        // Raw is always the scanned text. Decrypted is the plaintext from the first key that does
        // not throw, and is otherwise the scanned text with false.
        var keyNames = EncKeySvc.GetKeyNames();
        if (keyNames.Count == 0)
            return (scannedText, scannedText, false);

        try { Convert.FromBase64String(scannedText); }
        catch { return (scannedText, scannedText, false); }

        foreach (var kName in keyNames)
        {
            var pass = await EncKeySvc.GetKeyAsync(kName);
            if (pass is null) continue;
            try
            {
                // Any exception counts as a wrong key and the loop moves on. With
                // DefaultAesEncryptionService, "SGVsbG8=" decodes to 5 bytes, under the helper's
                // 64-byte minimum, so every key throws and the text comes back unchanged.
                var plain = await AesSvc.DecryptAsync(scannedText, pass);
                return (plain, scannedText, true);
            }
            catch { }
        }
        return (scannedText, scannedText, false);
    }

    private async Task StartScan()
    {
        try
        {
            await ScannerLauncher.LaunchScannerAsync();
        }
        catch (Exception)
        {
        }
    }

    private bool IsUrl(string text)
    {
        // Only absolute http and https URIs count, so mailto or file links are shown as plain
        // text.
        return Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    private async Task OpenUrl(string url)
    {
        await UrlLauncher.OpenAsync(url);
    }

    private async Task CopyResult()
    {
        // This copies the displayed, possibly decrypted, result rather than the raw scan. It does
        // nothing before the first scan.
        if (string.IsNullOrEmpty(lastScannedResult))
            return;

        await Clipboard.SetTextAsync(lastScannedResult);
        copied = true;
        StateHasChanged();
        await Task.Delay(2000);
        copied = false;
        StateHasChanged();
    }

    public void Dispose()
    {
        ScannerService.QRCodeScanned -= OnQRCodeScanned;
    }
}
