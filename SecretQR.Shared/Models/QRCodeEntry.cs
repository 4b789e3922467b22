namespace SecretQR.Shared.Models;

/// <summary>
/// One saved code. A new entry carries a fresh Id and its creation time; EncryptedText stays
/// empty for plain entries.
/// </summary>
public class QRCodeEntry
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string EncryptedText { get; set; } = string.Empty;
    public string EncryptionKeyName { get; set; } = string.Empty;
    public string Group { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
}
