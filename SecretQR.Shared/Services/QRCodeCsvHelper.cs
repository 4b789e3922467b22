/*
 * Converts QR code entries to and from CSV. Export writes a header row and one line per entry,
 * quoting fields where needed and formatting timestamps invariantly, and returns UTF-8 bytes with
 * a byte-order mark. Parse splits the text with a quote-aware scanner, finds columns by header
 * name in any order or case, and builds new entries with fresh ids and empty EncryptedText. Input
 * lacking a Name or Text column yields no entries.
 */
using System.Globalization;
using System.Text;
using SecretQR.Shared.Models;

namespace SecretQR.Shared.Services;

public static class QRCodeCsvHelper
{
    /// <summary>
    /// The header order must match the field order written in Export.
    /// </summary>
    private static readonly string[] Headers = ["Name", "Text", "EncryptionKeyName", "Group", "Note", "CreatedAt", "UpdatedAt"];
    /// <summary>
    /// Shared by export and parsing; the format has whole seconds and no time zone, so fractions
    /// and DateTime kind are lost on a round trip.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    public static byte[] Export(List<QRCodeEntry> entries)
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", Headers));
        foreach (var e in entries)
        {
            sb.Append(CsvEscape(e.Name)).Append(',');
            sb.Append(CsvEscape(e.Text)).Append(',');
            sb.Append(CsvEscape(e.EncryptionKeyName)).Append(',');
            sb.Append(CsvEscape(e.Group)).Append(',');
            sb.Append(CsvEscape(e.Note)).Append(',');
            sb.Append(e.CreatedAt.ToString(DateFormat, CultureInfo.InvariantCulture)).Append(',');
            sb.AppendLine(e.UpdatedAt.ToString(DateFormat, CultureInfo.InvariantCulture));
        }

        // The UTF-8 byte-order mark is prepended so readers can detect the encoding.
        var preamble = Encoding.UTF8.GetPreamble();
        var content = Encoding.UTF8.GetBytes(sb.ToString());
        var result = new byte[preamble.Length + content.Length];
        preamble.CopyTo(result, 0);
        content.CopyTo(result, preamble.Length);
        return result;
    }

    public static List<QRCodeEntry> Parse(string csvContent)
    {
        var entries = new List<QRCodeEntry>();
        var lines = ParseCsvLines(csvContent);
        // Empty input, or a header row alone, gives no entries.
        if (lines.Count < 2) return entries;

        var header = lines[0];
        int nameIdx = FindColumn(header, "Name");
        int textIdx = FindColumn(header, "Text");
        int keyIdx = FindColumn(header, "EncryptionKeyName");
        int groupIdx = FindColumn(header, "Group");
        int noteIdx = FindColumn(header, "Note");
        int createdIdx = FindColumn(header, "CreatedAt");
        int updatedIdx = FindColumn(header, "UpdatedAt");

        // Only Name and Text are required; other missing columns read as empty strings through
        // GetField.
        if (nameIdx < 0 || textIdx < 0) return entries;

        for (int i = 1; i < lines.Count; i++)
        {
            var fields = lines[i];
            // Skips empty rows and rows whose cells are all whitespace.
            if (fields.Count == 0 || fields.All(string.IsNullOrWhiteSpace)) continue;

            // Every parsed row gets a new 32-hex-digit id, so importing the same file twice
            // creates duplicate entries.
            var entry = new QRCodeEntry
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = GetField(fields, nameIdx),
                Text = GetField(fields, textIdx),
                EncryptionKeyName = GetField(fields, keyIdx),
                Group = GetField(fields, groupIdx),
                Note = GetField(fields, noteIdx),
                EncryptedText = string.Empty
            };

            // A missing or unparsable CreatedAt leaves the entry's initial value in place.
            if (createdIdx >= 0 && DateTime.TryParseExact(GetField(fields, createdIdx), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var created))
                entry.CreatedAt = created;
            // A missing or unparsable UpdatedAt falls back to the current local time.
            if (updatedIdx >= 0 && DateTime.TryParseExact(GetField(fields, updatedIdx), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var updated))
                entry.UpdatedAt = updated;
            else
                entry.UpdatedAt = DateTime.Now;

            entries.Add(entry);
        }

        return entries;
    }

    /// <summary>
    /// Null or empty becomes empty. Fields containing a quote, comma, CR or LF are wrapped in
    /// quotes with inner quotes doubled, so a"b becomes "a""b".
    /// </summary>
    private static string CsvEscape(string value)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;
        if (value.Contains('"') || value.Contains(',') || value.Contains('\n') || value.Contains('\r'))
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }

    /// <summary>
    /// Character scanner: inside quotes, commas and line breaks stay part of the cell, and outside
    /// quotes they end a cell or a row.
    /// </summary>
    private static List<List<string>> ParseCsvLines(string csv)
    {
        var result = new List<List<string>>();
        var currentLine = new List<string>();
        var cell = new StringBuilder();
        bool inQuotes = false;

        for (int i = 0; i < csv.Length; i++)
        {
            char c = csv[i];

            if (inQuotes)
            {
                if (c == '"')
                {
                    // A doubled quote inside a quoted cell is one literal quote.
                    if (i + 1 < csv.Length && csv[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    cell.Append(c);
                }
            }
            else
            {
                if (c == '"')
                {
                    // A quote opens quoting anywhere in a cell, not only at its start.
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    currentLine.Add(cell.ToString());
                    cell.Clear();
                }
                else if (c == '\r' || c == '\n')
                {
                    currentLine.Add(cell.ToString());
                    cell.Clear();
                    result.Add(currentLine);
                    currentLine = new List<string>();
                    // CRLF counts as one row break; a lone CR or LF also ends a row.
                    if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n')
                        i++;
                }
                else
                {
                    cell.Append(c);
                }
            }
        }

        // Adds a final row that lacks a trailing line break; after a trailing break nothing more
        // is added.
        if (cell.Length > 0 || currentLine.Count > 0)
        {
            currentLine.Add(cell.ToString());
            result.Add(currentLine);
        }

        return result;
    }

    /// <summary>
    /// Compares trimmed header names case-insensitively and returns the first match, or -1.
    /// </summary>
    private static int FindColumn(List<string> header, string name)
        => header.FindIndex(h => h.Trim().Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A negative or out-of-range index gives an empty string; present values are trimmed.
    /// </summary>
    private static string GetField(List<string> fields, int index)
        => index >= 0 && index < fields.Count ? fields[index].Trim() : string.Empty;
}
