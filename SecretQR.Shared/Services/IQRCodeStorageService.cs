/*
 * Declares async storage of QR code entries by string id, plus listing group names and clearing
 * all.
 */
using SecretQR.Shared.Models;

namespace SecretQR.Shared.Services;

public interface IQRCodeStorageService
{
    Task<List<QRCodeEntry>> GetAllAsync();
    Task<QRCodeEntry?> GetByIdAsync(string id);
    Task SaveAsync(QRCodeEntry entry);
    Task DeleteAsync(string id);
    Task<List<string>> GetGroupNamesAsync();
    Task ClearAllAsync();
}
