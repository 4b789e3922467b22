// Stand-ins for Essentials' Clipboard, Share, Email and Launcher on this machine, which has no
// phone: the clipboard holds its text, and what the app shares, mails or opens is written into the
// outbox folder, with one line printed for each.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Essentials.StandIns;

internal class MemoryClipboard : IClipboard
{
    private string? _text;

    public bool HasText => !string.IsNullOrEmpty(_text);

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        _text = text;
        Console.WriteLine($"[clipboard] {text}");
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);
}

internal static class Outbox
{
    /// <summary>
    /// A new file name in the outbox, stamped to the millisecond so nothing is overwritten.
    /// </summary>
    public static string NewPath(string outbox, string name) =>
        Path.Combine(outbox, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Path.GetFileName(name)}");

    public static string Copy(string outbox, string file)
    {
        var target = NewPath(outbox, file);
        File.Copy(file, target);
        return target;
    }
}

internal class OutboxShare(string outbox) : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        var path = Outbox.NewPath(outbox, "share.txt");
        File.WriteAllText(path, $"{request.Title}\n{request.Subject}\n{request.Text}\n{request.Uri}\n");
        Console.WriteLine($"[share] text \"{request.Title}\" -> {path}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request) =>
        RequestAsync(new ShareMultipleFilesRequest(request.Title ?? "", [request.File!]));

    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        foreach (var file in request.Files!)
        {
            Console.WriteLine($"[share] file \"{request.Title}\" -> {Outbox.Copy(outbox, file.FullPath)}");
        }
        return Task.CompletedTask;
    }
}

internal class OutboxEmail(string outbox) : IEmail
{
    /// <summary>
    /// This is fixed to true here, unlike Essentials, which reports whether the device can compose
    /// mail.
    /// </summary>
    public bool IsComposeSupported => true;

    public Task ComposeAsync() => ComposeAsync(new EmailMessage());

    public Task ComposeAsync(string subject, string body, params string[] to) =>
        ComposeAsync(new EmailMessage(subject, body, to));

    public Task ComposeAsync(EmailMessage? message)
    {
        message ??= new EmailMessage();
        var attachments = message.Attachments?.Select(a => $"{Outbox.Copy(outbox, a.FullPath)} ({a.ContentType})").ToList() ?? new();
        var path = Outbox.NewPath(outbox, "mail.txt");
        File.WriteAllLines(path,
        [
            $"To: {string.Join(", ", message.To ?? new())}",
            $"Subject: {message.Subject}",
            .. attachments.Select(a => $"Attachment: {a}"),
            "",
            message.Body ?? ""
        ]);
        Console.WriteLine($"[mail] \"{message.Subject}\" -> {path}");
        return Task.CompletedTask;
    }
}

internal class OutboxLauncher(string outbox) : ILauncher
{
    /// <summary>
    /// Both overloads always answer true here, unlike Essentials, which asks the platform whether
    /// anything can handle the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));
    /// <summary>
    /// This always succeeds here, where Essentials gives false when nothing can open the URI.
    /// </summary>
    public Task<bool> TryOpenAsync(string uri) => OpenAsync(new Uri(uri));
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    public Task<bool> OpenAsync(Uri uri)
    {
        File.AppendAllText(Path.Combine(outbox, "opened-links.txt"), uri + Environment.NewLine);
        Console.WriteLine($"[launcher] {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Console.WriteLine($"[launcher] file -> {Outbox.Copy(outbox, request.File!.FullPath)}");
        return Task.FromResult(true);
    }
}
