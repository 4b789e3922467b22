/*
 * Opens the device mail composer with or without one attachment; Essentials fills the draft and
 * the user sends it.
 */
using SecretQR.Shared.Services;

namespace SecretQR.Services;

public class MauiEmailService : IEmailService
{
    public bool IsSupported => Email.Default.IsComposeSupported;

    public Task SendEmailAsync(string subject, string body) =>
        Email.Default.ComposeAsync(subject, body);

    /// <summary>
    /// attachmentPath names a file on disk, and attachmentMimeType is its content type.
    /// </summary>
    public Task SendEmailWithAttachmentAsync(string subject, string body, string attachmentPath, string attachmentMimeType) =>
        Email.Default.ComposeAsync(new EmailMessage
        {
            Subject = subject,
            Body = body,
            Attachments = [new EmailAttachment(attachmentPath, attachmentMimeType)]
        });
}
