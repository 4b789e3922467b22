using QRCoder;
using SkiaSharp;

namespace SecretQR.Shared.Services;

/// <summary>
/// Draws QR codes from the QRCoder matrix: SVG markup for the pages, PNG for the PDF and mail.
/// </summary>
public static class QRCodeSvgGenerator
{
    public static string GenerateSvg(string text, int pixelsPerModule)
    {
        using var data = CreateData(text);
        return new SvgQRCode(data).GetGraphic(pixelsPerModule);
    }

    /// <summary>
    /// An opaque 8-bit RGB, non-interlaced PNG, the form GalleryPdfExporter reads back. A label is
    /// drawn centred under the code.
    /// </summary>
    public static byte[] GeneratePng(string text, int pixelsPerModule, string? label = null)
    {
        using var data = CreateData(text);
        var matrix = data.ModuleMatrix;
        int size = matrix.Count * pixelsPerModule;
        using var font = new SKFont(SKTypeface.Default, pixelsPerModule * 3);
        int labelHeight = string.IsNullOrEmpty(label) ? 0 : (int)(font.Size * 2);

        using var bitmap = new SKBitmap(new SKImageInfo(size, size + labelHeight, SKColorType.Rgb888x, SKAlphaType.Opaque));
        using (var canvas = new SKCanvas(bitmap))
        using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false })
        {
            canvas.Clear(SKColors.White);
            for (int y = 0; y < matrix.Count; y++)
                for (int x = 0; x < matrix.Count; x++)
                    if (matrix[y][x])
                        canvas.DrawRect(x * pixelsPerModule, y * pixelsPerModule, pixelsPerModule, pixelsPerModule, paint);
            if (labelHeight > 0)
            {
                paint.IsAntialias = true;
                canvas.DrawText(label, size / 2f, size + font.Size, SKTextAlign.Center, font, paint);
            }
        }
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return png.ToArray();
    }

    private static QRCodeData CreateData(string text)
    {
        using var generator = new QRCodeGenerator();
        return generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
    }
}
