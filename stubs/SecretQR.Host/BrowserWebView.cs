// Stands in for BlazorWebView's platform handler on this machine, which has no phone: it shows a
// page's BlazorWebView (its HostPage and RootComponents) through a WebViewManager to a browser.
// Content is served over HTTP; the manager's messages travel over a WebSocket, behind the
// window.external bridge that the platform web views provide.
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Maui.Controls;

namespace SecretQR.Host;

/// <summary>
/// Only the latest browser socket gets the manager's messages: a socket that opens later takes over
/// the outgoing channel from the earlier one, and the earlier one is no longer sent to.
/// </summary>
public class BrowserWebView(IServiceProvider services, IFileProvider files)
{
    private const string SocketPath = "/_webview";
    private const string NavigatePrefix = "__navigate:";
    private static readonly Uri AppBase = new("http://0.0.0.0/");

    // Defines window.external over the WebSocket (sends wait until it opens), then starts Blazor.
    private const string BridgeScript = """
        <script>
        (() => {
            const socket = new WebSocket(`${location.protocol === "https:" ? "wss" : "ws"}://${location.host}/_webview`);
            const pending = [];
            let receive = () => { };
            socket.onopen = () => pending.splice(0).forEach(m => socket.send(m));
            socket.onmessage = e => e.data.startsWith("__navigate:") ? location.assign(e.data.substring(11)) : receive(e.data);
            window.external = {
                sendMessage: m => socket.readyState === WebSocket.OPEN ? socket.send(m) : pending.push(m),
                receiveMessage: callback => receive = callback
            };
            Blazor.start();
        })();
        </script>
        """;

    private readonly IServiceProvider _services = services;
    private readonly IFileProvider _files = files;
    private Manager? _manager;
    private Channel<string>? _outgoing;

    /// <summary>
    /// Shows the BlazorWebView of this page, replacing the one shown before, and sends an open
    /// browser to it.
    /// </summary>
    public async Task ShowAsync(Page page)
    {
        var view = page.FindByName<BlazorWebView>("blazorWebView");
        view.NotifyInitializing();
        var manager = new Manager(this, Path.GetFileName(view.HostPage!));
        foreach (var root in view.RootComponents)
        {
            await manager.Dispatcher.InvokeAsync(() => manager.AddRootComponentAsync(root.ComponentType!, root.Selector!, ParameterView.Empty));
        }
        var previous = Interlocked.Exchange(ref _manager, manager);
        view.NotifyInitialized(manager);
        manager.Navigate("/");
        if (previous != null)
        {
            await previous.DisposeAsync();
        }
    }

    public async Task HandleAsync(HttpContext context)
    {
        if (context.Request.Path == SocketPath && context.WebSockets.IsWebSocketRequest)
        {
            await RunSocketAsync(await context.WebSockets.AcceptWebSocketAsync(), context.RequestAborted);
            return;
        }

        var uri = new Uri(AppBase, context.Request.Path.Value).ToString();
        if (_manager == null || !_manager.TryGetContent(uri, out var status, out var content, out var headers))
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        context.Response.StatusCode = status;
        foreach (var (name, value) in headers)
        {
            if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.Headers[name] = value;
            }
        }
        await using (content)
        {
            if (headers.TryGetValue("Content-Type", out var type) && type.StartsWith("text/html"))
            {
                var html = await new StreamReader(content).ReadToEndAsync();
                await context.Response.WriteAsync(html.Replace("</body>", BridgeScript + "</body>"));
            }
            else
            {
                await content.CopyToAsync(context.Response.Body);
            }
        }
    }

    private async Task RunSocketAsync(WebSocket socket, CancellationToken aborted)
    {
        var outgoing = Channel.CreateUnbounded<string>();
        _outgoing = outgoing;
        var sending = Task.Run(async () =>
        {
            await foreach (var message in outgoing.Reader.ReadAllAsync(aborted))
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, aborted);
            }
        }, aborted);

        var buffer = new byte[64 * 1024];
        var received = new MemoryStream();
        while (socket.State == WebSocketState.Open)
        {
            var result = await socket.ReceiveAsync(buffer, aborted);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                break;
            }
            received.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                _manager?.Receive(Encoding.UTF8.GetString(received.ToArray()));
                received.SetLength(0);
            }
        }

        Interlocked.CompareExchange(ref _outgoing, null, outgoing);
        outgoing.Writer.TryComplete();
        await sending.ContinueWith(_ => { });
    }

    private void Send(string message) => _outgoing?.Writer.TryWrite(message);

    private sealed class Manager(BrowserWebView owner, string hostPage)
        : WebViewManager(owner._services, Microsoft.AspNetCore.Components.Dispatcher.CreateDefault(), AppBase,
            owner._files, new JSComponentConfigurationStore(), hostPage)
    {
        public bool TryGetContent(string uri, out int status, out Stream content, out IDictionary<string, string> headers) =>
            TryGetResponseContent(uri, true, out status, out _, out content, out headers);

        public void Receive(string message) => MessageReceived(AppBase, message);

        protected override void NavigateCore(Uri absoluteUri) => owner.Send(NavigatePrefix + absoluteUri.PathAndQuery);

        protected override void SendMessage(string message) => owner.Send(message);
    }
}
