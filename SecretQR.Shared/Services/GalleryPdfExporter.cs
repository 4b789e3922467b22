/*
 * Renders QR code entries into a PDF gallery three codes per row, each with its name under it, and
 * returns the file as bytes. Export first turns each entry into a PNG, then uses QuestPDF's fluent
 * layout if the library can be set up. If it can't, a hand-built PDF 1.4 writer decodes each PNG
 * to raw RGB, recompresses it as a zlib image stream, and places images and Helvetica text by
 * fixed coordinates. Static flags remember the QuestPDF probe and the font registration so each
 * runs at most once per process.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SecretQR.Shared.Models;

namespace SecretQR.Shared.Services;

public static class GalleryPdfExporter
{
    /// <summary>
    /// Default text font for the QuestPDF path; EnsureQuestPdfFont switches it to Helvetica when no
    /// NotoSansJP resource is embedded.
    /// </summary>
    private static string _fontFamily = "Noto Sans JP";
    /// <summary>
    /// Cells per grid row in both rendering paths; it also drives the row and page counts and the
    /// filler cells.
    /// </summary>
    private const int Cols = 3;
    /// <summary>
    /// Result of the one-time QuestPDF probe, valid only once _checked is true.
    /// </summary>
    private static bool _questPdfAvailable = false;
    private static bool _checked = false;
    /// <summary>
    /// Set before registration is attempted, so registration never runs twice, even after a
    /// failure.
    /// </summary>
    private static bool _fontRegistered = false;

    /// <summary>
    /// Probes QuestPDF by setting its license. Any exception marks the library unusable, and the
    /// cached answer is returned on later calls.
    /// </summary>
    private static bool IsQuestPdfAvailable()
    {
        if (_checked) return _questPdfAvailable;
        _checked = true;
        try
        {
            QuestPDF.Settings.License = LicenseType.Community;
            _questPdfAvailable = true;
        }
        catch
        {
            _questPdfAvailable = false;
        }
        return _questPdfAvailable;
    }

    /// <summary>
    /// Returns an empty array rather than a PDF when entries is empty or every PNG generation
    /// failed. Each code is generated at scale 8 from EncryptedText when it is non-empty, otherwise
    /// from Text.
    /// </summary>
    public static byte[] Export(IReadOnlyList<QRCodeEntry> entries, string title)
    {
        var qrItems = new List<(QRCodeEntry entry, byte[] png)>();
        foreach (var e in entries)
        {
            var data = !string.IsNullOrEmpty(e.EncryptedText) ? e.EncryptedText : e.Text;
            // A failed generation drops only that entry; the remaining entries still export.
            try { qrItems.Add((e, QRCodeSvgGenerator.GeneratePng(data, 8))); }
            catch { }
        }
        if (qrItems.Count == 0) return Array.Empty<byte>();

        if (!IsQuestPdfAvailable())
            return ExportManualPdf(qrItems, "QR Code Gallery");

        return ExportWithQuestPdf(qrItems, title);
    }

    /// <summary>
    /// Registers the first embedded resource whose name contains NotoSansJP (case-insensitive) with
    /// QuestPDF's font manager. With no match, pages use Helvetica instead.
    /// </summary>
    private static void EnsureQuestPdfFont()
    {
        if (_fontRegistered) return;
        _fontRegistered = true;

        var asm = typeof(GalleryPdfExporter).Assembly;
        var fontRes = asm.GetManifestResourceNames().FirstOrDefault(n => n.Contains("NotoSansJP", StringComparison.OrdinalIgnoreCase));
        if (fontRes != null)
        {
            using var fontStream = asm.GetManifestResourceStream(fontRes);
            if (fontStream != null) QuestPDF.Drawing.FontManager.RegisterFont(fontStream);
        }
        else
        {
            // Fallback: no Japanese font resource
            _fontFamily = "Helvetica";
        }
    }

    private static byte[] ExportWithQuestPdf(List<(QRCodeEntry entry, byte[] png)> qrItems, string title)
    {
        // Must run before the document is generated, because the page's default text style reads
        // _fontFamily.
        EnsureQuestPdfFont();
        var doc = Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.MarginHorizontal(30);
                page.MarginVertical(25);
                page.DefaultTextStyle(x => x.FontFamily(_fontFamily).FontSize(9));

                page.Header().PaddingBottom(10).Text(title).FontSize(16).SemiBold();

                page.Content().Column(column =>
                {
                    // Steps through the items Cols at a time; for example, 7 items give rows of 3,
                    // 3 and 1.
                    for (int i = 0; i < qrItems.Count; i += Cols)
                    {
                        var rowItems = qrItems.Skip(i).Take(Cols).ToList();
                        column.Item().PaddingBottom(8).Row(row =>
                        {
                            foreach (var (entry, png) in rowItems)
                            {
                                row.RelativeItem(1).Border(0.5f).BorderColor(Colors.Grey.Lighten2).Padding(8).Column(cell =>
                                {
                                    cell.Item().AlignCenter().Width(120).Height(120).Image(png);
                                    cell.Item().PaddingTop(4).AlignCenter().Text(entry.Name ?? "").FontSize(9);
                                    // Encrypted entries get a lock glyph under the name.
                                    if (!string.IsNullOrEmpty(entry.EncryptedText))
                                        cell.Item().AlignCenter().Text("🔒").FontSize(8);
                                });
                            }
                            // Pads a short last row with empty relative cells so its items keep a
                            // third of the width each instead of stretching.
                            for (int j = rowItems.Count; j < Cols; j++)
                                row.RelativeItem(1);
                        });
                    }
                });

                page.Footer().AlignCenter().Text(text =>
                {
                    text.CurrentPageNumber(); text.Span(" / "); text.TotalPages();
                });
            });
        });

        // GeneratePdf writes into the memory stream, and its bytes are returned.
        using var ms = new MemoryStream();
        doc.GeneratePdf(ms);
        return ms.ToArray();
    }

    // Manual PDF generation as emergency fallback
    private static byte[] ExportManualPdf(List<(QRCodeEntry entry, byte[] png)> qrItems, string title)
    {
        // Objects are numbered from 1 in the order they are added; those numbers are used directly
        // as PDF object references.
        var pdf = new PdfByteBuilder();

        // Page: A4 = 595 x 842 points
        float pageW = 595, pageH = 842;
        float leftM = 30, rightM = 30, topM = 25, bottomM = 25;
        // Cell width is (595 - 30 - 30) / 3 ≈ 178.3 points.
        float cellW = (pageW - leftM - rightM) / Cols;
        float qrSize = 120;
        float labelSize = 9;
        float rowH = 160;
        float titleSize = 16, titleGap = 15;
        float footerH = 20;
        // The title takes 16 + 15 points below the top margin, so content spans from y = 786 down
        // to y = 45. That gives (741 / 160) = 4 rows per page, and Math.Max keeps at least one
        // row.
        float contentTop = pageH - topM - titleSize - titleGap;
        float contentBottom = bottomM + footerH;
        int perPage = Math.Max(1, (int)((contentTop - contentBottom) / rowH));
        // Ceiling divisions: 20 items give 7 rows, and 7 rows at 4 per page give 2 pages.
        int totalRows = (qrItems.Count + Cols - 1) / Cols;
        int pageCount = (totalRows + perPage - 1) / perPage;

        // A single standard Helvetica font object, referenced by every page as /F1; all text drawn
        // with it has been reduced to printable ASCII.
        int fontObj = pdf.AddObj("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");

        var imgObjs = new List<int>();
        // All image objects are added before any page, and imgObjs[i] holds the object number for
        // qrItems[i].
        foreach (var (_, png) in qrItems)
        {
            // The decoder treats the PNG as 8-bit RGB with no alpha, reading exactly three bytes
            // per pixel per scanline.
            int w = ReadPngWidth(png), h = ReadPngHeight(png);
            var rgbPixels = DecodePngToRawRgb(ExtractPngIdatData(png), w, h);
            var compressed = ZlibCompress(rgbPixels);
            // The object number also names the image resource, so object 5 is drawn as /Im5.
            imgObjs.Add(pdf.AddStreamObj($"/Type /XObject /Subtype /Image /Width {w} /Height {h} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode", compressed));
        }

        var pageRefs = new List<int>();
        int itemIdx = 0;
        for (int page = 0; page < pageCount; page++)
        {
            // The last page may get fewer rows: with 4 rows per page and 7 rows, page 1 gets 4 and
            // page 2 gets 3.
            int rowsThisPage = Math.Min(perPage, totalRows - page * perPage);
            // itemIdx carries the first item of this page; the inner loop advances it.
            int itemStart = itemIdx;
            int itemsThisPage = Math.Min(rowsThisPage * Cols, qrItems.Count - itemStart);
            var content = new StringBuilder();

            // PDF space has its origin at the bottom-left, so y counts down from the top: the
            // title baseline sits at 842 - 25 - 16 = 801.
            float titleY = pageH - topM - titleSize;
            content.Append($"BT /F1 {titleSize} Tf {leftM:F1} {titleY:F1} Td ({EscapePdfString(ToAsciiSafe(title))}) Tj ET\n");

            float curY = titleY - titleGap;
            int colInRow = 0;

            for (int i = 0; i < itemsThisPage && itemStart + i < qrItems.Count; i++)
            {
                int idx = itemStart + i;
                var entry = qrItems[idx].entry;
                int im = imgObjs[idx];

                float colX = leftM + colInRow * cellW;
                // Centers the 120-point image in its cell, an inset of about 29.2 points.
                float imgX = colX + (cellW - qrSize) / 2;
                float imgY = curY - qrSize;

                // The cm matrix scales the unit image square to 120 × 120 points at (imgX, imgY),
                // and q/Q keep that transform from affecting later drawing.
                content.Append($"q {qrSize:F1} 0 0 {qrSize:F1} {imgX:F1} {imgY:F1} cm /Im{im} Do Q\n");

                string label = ToAsciiSafe(entry.Name ?? "");
                if (label.Length > 0)
                {
                    float labelY = imgY - labelSize - 4;
                    // Width is estimated at half the font size per character, so centering is
                    // approximate; a 10-character name counts as 45 points.
                    float approxW = label.Length * labelSize * 0.5f;
                    float textX = colX + (cellW - approxW) / 2;
                    content.Append($"BT /F1 {labelSize} Tf {textX:F1} {labelY:F1} Td ({EscapePdfString(label)}) Tj ET\n");

                    // The [E] marker sits inside the label check, so it appears only for encrypted
                    // entries that also have a non-empty name.
                    if (!string.IsNullOrEmpty(entry.EncryptedText))
                    {
                        float lockY = labelY - 10;
                        float lockX = colX + cellW / 2 - 3;
                        content.Append($"BT /F1 8 Tf {lockX:F1} {lockY:F1} Td ([E]) Tj ET\n");
                    }
                }

                colInRow++;
                // After Cols items the next row starts, 160 points lower.
                if (colInRow >= Cols) { colInRow = 0; curY -= rowH; }
                itemIdx = itemStart + i + 1;
            }

            string pn = $"{page + 1} / {pageCount}";
            // Approximate centering using Helvetica average width (~0.5 * size per char)
            float pnW = pn.Length * 4;
            // For a page label "1 / 2", five characters give 20 points, so x = 287.5.
            float pnX = (pageW - pnW) / 2;
            content.Append($"BT /F1 8 Tf {pnX:F1} {bottomM:F1} Td ({pn}) Tj ET\n");

            // Page content is compressed the same way as the images and stored as a FlateDecode
            // stream object.
            byte[] stream = ZlibCompress(Encoding.ASCII.GetBytes(content.ToString()));
            int streamObj = pdf.AddStreamObj("/Filter /FlateDecode", stream);

            // Resources list only this page's images, named /Im plus their object number to match
            // the Do operators.
            var resSb = new StringBuilder();
            resSb.Append($"/Font << /F1 {fontObj} 0 R >> /XObject <<");
            for (int i = 0; i < itemsThisPage && itemStart + i < qrItems.Count; i++)
            {
                int idx = itemStart + i;
                resSb.Append($" /Im{imgObjs[idx]} {imgObjs[idx]} 0 R");
            }
            resSb.Append(" >>");
            int resObj = pdf.AddObj($"<< {resSb} >>");

            // The parent Pages object has no number yet, so the page holds a literal {PAGES}
            // placeholder that PatchAll replaces later.
            int pageObj = pdf.AddObj($"<< /Type /Page /Parent {{PAGES}}" +
                $" /MediaBox [0 0 {pageW:F0} {pageH:F0}]" +
                $" /Contents {streamObj} 0 R /Resources {resObj} 0 R >>");
            pageRefs.Add(pageObj);
        }

        string kids = string.Join(" ", pageRefs.Select(id => $"{id} 0 R"));
        int pagesObj = pdf.AddObj($"<< /Type /Pages /Kids [{kids}] /Count {pageRefs.Count} >>");
        // Must run before Serialize, or the page dictionaries would still contain the placeholder.
        pdf.PatchAll("{PAGES}", $"{pagesObj} 0 R");
        // The catalog is added last, and its number becomes the trailer's /Root.
        int catalogObj = pdf.AddObj($"<< /Type /Catalog /Pages {pagesObj} 0 R >>");
        return pdf.Serialize(catalogObj);
    }

    /// <summary>
    /// Replaces every character outside printable ASCII (32–126) with '?' and keeps the length, so
    /// "café" becomes "caf?". Null or empty input gives an empty string.
    /// </summary>
    private static string ToAsciiSafe(string text)
    {
        if (string.IsNullOrEmpty(text)) return "";
        var sb = new StringBuilder(text.Length);
        foreach (char c in text) sb.Append(c >= 32 && c < 127 ? c : '?');
        return sb.ToString();
    }

    /// <summary>
    /// Backslashes are escaped first so the backslashes added before parentheses are not doubled.
    /// </summary>
    private static string EscapePdfString(string s) =>
        s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

    /// <summary>
    /// Reads the big-endian 32-bit value at bytes 16–19, the first IHDR field after the 8-byte
    /// signature and the chunk length and type. Arrays too short for it yield 1.
    /// </summary>
    private static int ReadPngWidth(byte[] png)
    {
        if (png.Length < 24) return 1;
        return (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
    }

    private static int ReadPngHeight(byte[] png)
    {
        if (png.Length < 24) return 1;
        return (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
    }

    /// <summary>
    /// Walks chunks from just after the 8-byte signature. Each chunk is a 4-byte length, a 4-byte
    /// type, the data and a 4-byte CRC, hence the step of 12 plus length. All IDAT data is
    /// concatenated because image data may be split across several chunks.
    /// </summary>
    private static byte[] ExtractPngIdatData(byte[] png)
    {
        using var ms = new MemoryStream();
        int pos = 8;
        while (pos + 8 < png.Length)
        {
            int len = (png[pos] << 24) | (png[pos + 1] << 16) | (png[pos + 2] << 8) | png[pos + 3];
            string type = Encoding.ASCII.GetString(png, pos + 4, 4);
            if (type == "IDAT") ms.Write(png, pos + 8, len);
            pos += 12 + len;
        }
        return ms.ToArray();
    }

    private static byte[] DecodePngToRawRgb(byte[] zlibData, int w, int h)
    {
        byte[] raw;
        // Drops the two-byte zlib header when the first byte is 0x78 so DeflateStream gets raw
        // deflate data; the Adler-32 trailer is not checked.
        using (var inputMs = new MemoryStream(zlibData.Length > 2 && zlibData[0] == 0x78
            ? zlibData[2..] : zlibData))
        using (var ds = new DeflateStream(inputMs, CompressionMode.Decompress))
        using (var outMs = new MemoryStream())
        {
            ds.CopyTo(outMs);
            raw = outMs.ToArray();
        }

        // Each scanline is one filter-type byte plus three bytes per pixel; a width of 200 gives
        // 601 bytes.
        int rowLen = 1 + w * 3;
        var result = new byte[w * h * 3];
        // The row above the first scanline counts as all zeros.
        var prevRow = new byte[w * 3];

        for (int row = 0; row < h; row++)
        {
            int rowStart = row * rowLen;
            byte filter = raw[rowStart];
            var cur = new byte[w * 3];

            for (int i = 0; i < w * 3; i++)
            {
                byte x = raw[rowStart + 1 + i];
                // a, b and c are the same channel's left, above and upper-left bytes, three bytes
                // apart; past the left edge they count as 0.
                byte a = i >= 3 ? cur[i - 3] : (byte)0;
                byte b = prevRow[i];
                byte c = i >= 3 ? prevRow[i - 3] : (byte)0;

                // Filter types 0–4 are None, Sub, Up, Average and Paeth, with sums wrapping modulo
                // 256 through the byte casts. Unknown types pass bytes through unchanged.
                cur[i] = filter switch
                {
                    0 => x,
                    1 => (byte)(x + a),
                    2 => (byte)(x + b),
                    3 => (byte)(x + (byte)((a + b) / 2)),
                    4 => (byte)(x + PaethPredictor(a, b, c)),
                    _ => x
                };
            }
            Buffer.BlockCopy(cur, 0, result, row * w * 3, w * 3);
            // The unfiltered row becomes the reference row for the next scanline.
            prevRow = cur;
        }
        return result;
    }

    /// <summary>
    /// Returns whichever of left, above and upper-left is closest to a + b - c, preferring a and
    /// then b on ties. For a = 10, b = 20, c = 15: p = 15, distances 5, 5 and 0, so c is returned.
    /// </summary>
    private static byte PaethPredictor(byte a, byte b, byte c)
    {
        int p = a + b - c;
        int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        if (pa <= pb && pa <= pc) return a;
        if (pb <= pc) return b;
        return c;
    }

    /// <summary>
    /// Builds a zlib stream by hand: the header 0x78 0x01, a raw deflate body, then the big-endian
    /// Adler-32 of the uncompressed data.
    /// </summary>
    private static byte[] ZlibCompress(byte[] data)
    {
        using var ms = new MemoryStream();
        ms.WriteByte(0x78); ms.WriteByte(0x01);
        // leaveOpen keeps ms usable after disposing the DeflateStream, which flushes the final
        // block before the checksum is appended.
        using (var ds = new DeflateStream(ms, CompressionLevel.Fastest, true))
            ds.Write(data, 0, data.Length);
        uint a = 1, b = 0;
        // Both sums are kept modulo 65521; a single byte 1 gives a = 2, b = 2 and a checksum of
        // 0x00020002.
        foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
        uint adler = (b << 16) | a;
        ms.WriteByte((byte)(adler >> 24)); ms.WriteByte((byte)(adler >> 16));
        ms.WriteByte((byte)(adler >> 8)); ms.WriteByte((byte)adler);
        return ms.ToArray();
    }

    /// <summary>
    /// Keeps objects in memory and assigns byte offsets only when Serialize writes them, so objects
    /// can be patched after being added.
    /// </summary>
    private sealed class PdfByteBuilder
    {
        /// <summary>
        /// Holds either plain dictionary text or a stream dictionary with its bytes; Serialize
        /// tells them apart by whether StreamBytes is non-null.
        /// </summary>
        private readonly struct ObjData
        {
            public readonly string? DictText;
            public readonly string? StreamDict;
            public readonly byte[]? StreamBytes;
            public ObjData(string dictText) { DictText = dictText; StreamDict = null; StreamBytes = null; }
            public ObjData(string streamDict, byte[] streamBytes) { DictText = null; StreamDict = streamDict; StreamBytes = streamBytes; }
        }
        private readonly List<byte[]?> _objBodies = new();
        private readonly List<ObjData> _objs = new();

        /// <summary>
        /// Returns the new object's 1-based number, which equals the count after adding.
        /// </summary>
        public int AddObj(string dictText)
        {
            _objs.Add(new ObjData(dictText));
            return _objs.Count;
        }

        public int AddStreamObj(string dictEntries, byte[] streamBytes)
        {
            _objs.Add(new ObjData(dictEntries, streamBytes));
            return _objs.Count;
        }

        /// <summary>
        /// Rewrites only plain dictionary objects; stream objects are left untouched.
        /// </summary>
        public void PatchAll(string placeholder, string replacement)
        {
            for (int i = 0; i < _objs.Count; i++)
            {
                var o = _objs[i];
                if (o.DictText != null && o.DictText.Contains(placeholder))
                    _objs[i] = new ObjData(o.DictText.Replace(placeholder, replacement));
            }
        }

        public byte[] Serialize(int rootObjId)
        {
            using var ms = new MemoryStream();
            // The second comment line holds high-byte characters that mark the file as binary, so
            // it is written through Encoding.Latin1, one byte each, unlike the ASCII headers.
            ms.Write(Encoding.Latin1.GetBytes("%PDF-1.4\n%âãÏÓ\n"));

            var offsets = new long[_objs.Count];
            for (int i = 0; i < _objs.Count; i++)
            {
                // Each object's starting byte position is recorded for the cross-reference table.
                offsets[i] = ms.Position;
                int id = i + 1;
                var obj = _objs[i];
                if (obj.StreamBytes != null)
                {
                    // /Length is the byte count of the stored, already compressed stream data.
                    Write(ms, $"{id} 0 obj\n<< {obj.StreamDict} /Length {obj.StreamBytes.Length} >>\nstream\n");
                    ms.Write(obj.StreamBytes, 0, obj.StreamBytes.Length);
                    Write(ms, "\nendstream\nendobj\n");
                }
                else
                {
                    Write(ms, $"{id} 0 obj\n{obj.DictText}\nendobj\n");
                }
            }

            long xrefPos = ms.Position;
            // The count includes object 0, the head of the free list.
            int total = _objs.Count + 1;
            Write(ms, $"xref\n0 {total}\n");
            // Every cross-reference entry is exactly 20 bytes: a 10-digit offset, a 5-digit
            // generation, a type letter, then a space and a line feed.
            Write(ms, "0000000000 65535 f \n");
            for (int i = 0; i < _objs.Count; i++)
                Write(ms, $"{offsets[i]:D10} 00000 n \n");

            Write(ms, "trailer\n");
            Write(ms, $"<< /Size {total} /Root {rootObjId} 0 R >>\n");
            Write(ms, "startxref\n");
            // Points to the byte position where the xref keyword begins.
            Write(ms, $"{xrefPos}\n");
            Write(ms, "%%EOF\n");
            return ms.ToArray();
        }

        /// <summary>
        /// Encodes text as ASCII; every string passed here is built from ASCII-only parts.
        /// </summary>
        private static void Write(MemoryStream ms, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            ms.Write(bytes, 0, bytes.Length);
        }
    }
}
