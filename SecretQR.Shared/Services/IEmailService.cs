/*
 * Declares sending email with or without an attachment, plus a support flag.
 */
namespace SecretQR.Shared.Services;

public interface IEmailService
{
    bool IsSupported { get; }
    Task SendEmailAsync(string subject, string body);
    Task SendEmailWithAttachmentAsync(string subject, string body, string attachmentPath, string attachmentMimeType);
}
