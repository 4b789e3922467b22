/*
 * Declares sharing text under a title, with a support flag.
 */
namespace SecretQR.Shared.Services;

public interface IShareService
{
    Task ShareTextAsync(string text, string title);
    bool IsSupported { get; }
}
