/*
 * Unit tests for the shared services: AES round trips and failures, CSV export and parse, PNG QR
 * generation read back with ZXing, PDF gallery page counts, and scanner event delivery. Each test
 * builds its own inputs and calls the services directly, so the tests share no state and can run
 * in any order.
 */
using System.Security.Cryptography;
using System.Text;
using SecretQR.Shared.Models;
using SecretQR.Shared.Services;
using SkiaSharp;
using ZXing;

namespace SecretQR.Tests;

public class SharedServicesTests
{
    [Fact]
    public void Aes_RoundTrips_AndRejectsWrongPasswordAndShortInput()
    {
        var cipher = AesEncryptionHelper.Encrypt("秘密のテキスト", "pass");

        Assert.Equal("秘密のテキスト", AesEncryptionHelper.Decrypt(cipher, "pass"));
        // The fixture ciphertext was made under another password, so decrypting it with "wrong"
        // must raise a CryptographicException or a subtype of it.
        Assert.ThrowsAny<CryptographicException>(() => AesEncryptionHelper.Decrypt(PageTestBase.HelloUnderPw, "wrong"));
        // A 63-byte payload must be rejected as too short with an ArgumentException, not treated
        // as ciphertext.
        Assert.Throws<ArgumentException>(() => AesEncryptionHelper.Decrypt(Convert.ToBase64String(new byte[63]), "pass"));
    }

    [Fact]
    public void Csv_ExportThenParse_KeepsQuotesCommasLineBreaksAndDates()
    {
        var created = new DateTime(2024, 3, 5, 14, 22, 7);
        var entry = new QRCodeEntry
        {
            Name = "say \"hi\", now",
            Text = "line one\r\nline two",
            EncryptionKeyName = "key",
            Group = "g1",
            Note = "a,b",
            CreatedAt = created,
            UpdatedAt = created.AddDays(1)
        };

        // GetString keeps a leading byte order mark as U+FEFF, which would otherwise stick to the
        // first header name.
        var csv = Encoding.UTF8.GetString(QRCodeCsvHelper.Export([entry])).TrimStart('\uFEFF');
        var parsed = Assert.Single(QRCodeCsvHelper.Parse(csv));

        Assert.Equal(entry.Name, parsed.Name);
        Assert.Equal(entry.Text, parsed.Text);
        Assert.Equal(entry.Note, parsed.Note);
        Assert.Equal(entry.Group, parsed.Group);
        Assert.Equal(created, parsed.CreatedAt);
        Assert.Equal(created.AddDays(1), parsed.UpdatedAt);
    }

    [Fact]
    public void Csv_Parse_NeedsNameAndText_AndSkipsBlankRows()
    {
        // A header without both Name and Text columns yields no entries at all.
        Assert.Empty(QRCodeCsvHelper.Parse("Name,Group\nA,g\n"));
        Assert.Empty(QRCodeCsvHelper.Parse("Text,Group\nA,g\n"));

        // The empty line and the whitespace-only row are dropped, so only A and B remain.
        var rows = QRCodeCsvHelper.Parse("Name,Text\nA,1\n\n , \nB,2\n");
        Assert.Equal(["A", "B"], rows.Select(r => r.Name));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Label")]
    public void Png_DecodesBackToTheText(string? label)
    {
        var png = QRCodeSvgGenerator.GeneratePng("https://example.com/秘密", 8, label);

        using var bitmap = SKBitmap.Decode(png);
        // Three bytes per pixel in row-major order, so a 100×100 image fills 30,000 bytes and i
        // steps by 3.
        var rgb = new byte[bitmap.Width * bitmap.Height * 3];
        for (int y = 0, i = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++, i += 3)
            {
                var c = bitmap.GetPixel(x, y);
                (rgb[i], rgb[i + 1], rgb[i + 2]) = (c.Red, c.Green, c.Blue);
            }
        var source = new RGBLuminanceSource(rgb, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.RGB24);
        var result = new BarcodeReaderGeneric().Decode(source);

        Assert.Equal("https://example.com/秘密", result?.Text);
    }

    [Fact]
    public void Pdf_ThirteenEntriesGiveTwoPages_NoEntriesGiveNothing()
    {
        var entries = Enumerable.Range(1, 13).Select(i => new QRCodeEntry { Name = $"E{i}", Text = $"text {i}" }).ToList();

        var pdf = Encoding.ASCII.GetString(GalleryPdfExporter.Export(entries, "Gallery"));

        Assert.StartsWith("%PDF-1.4", pdf);
        Assert.Contains("/Type /Pages /Kids [", pdf);
        // Thirteen entries do not fit on one page, so the page tree must list two.
        Assert.Contains("/Count 2 >>", pdf);
        // An empty list produces an empty byte array rather than a PDF with no pages.
        Assert.Empty(GalleryPdfExporter.Export([], "Gallery"));
    }

    [Fact]
    public void Scanner_NotifiedCodeReachesTheHandler()
    {
        var scanner = new QRScannerService();
        string? received = null;
        scanner.QRCodeScanned += (_, code) => received = code;

        scanner.NotifyQRCodeScanned("CODE-1");

        // This is checked right after the call, so the handler must run before NotifyQRCodeScanned
        // returns.
        Assert.Equal("CODE-1", received);
    }
}
