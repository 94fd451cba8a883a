// Stand-in for BestHTTP's web socket: a real ClientWebSocket connection to the stand-in server (ws://), whose
// open, message, close and error events run on the player loop's thread.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BestHTTP.WebSocket
{
    public sealed class WebSocket
    {
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly Channel<string> outgoing = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        volatile bool open;
        volatile bool closing;
        int ended;

        public WebSocket(Uri uri)
        {
            InternalRequest = new HTTPRequest(uri);
        }

        // The request that opens the connection; its ConnectTimeout bounds the opening.
        public HTTPRequest InternalRequest { get; }

        public event Action<WebSocket> OnOpen;
        public event Action<WebSocket, string> OnMessage;
        public event Action<WebSocket, ushort, string> OnClosed;
        public event Action<WebSocket, string> OnError;

        public void Open()
        {
            string address = StubNetwork.Rewrite(InternalRequest.Uri.AbsoluteUri);
            TimeSpan connectTimeout = InternalRequest.ConnectTimeout;
            Task.Run(async () =>
            {
                try
                {
                    using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(stop.Token))
                    {
                        timeout.CancelAfter(connectTimeout);
                        await socket.ConnectAsync(new Uri(address), timeout.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    if (stop.IsCancellationRequested) End(() => OnClosed?.Invoke(this, 1000, "Closed"));
                    else End(() => OnError?.Invoke(this, e is OperationCanceledException ? "Connection timed out" : e.Message));
                    socket.Dispose();
                    return;
                }
                if (closing)
                {
                    // Closed while it was opening.
                    End(() => OnClosed?.Invoke(this, 1000, "Closed"));
                    socket.Dispose();
                    return;
                }
                open = true;
                PlayerLoop.Post(() => OnOpen?.Invoke(this));
                _ = Task.Run(SendLoop);
                await ReceiveLoop().ConfigureAwait(false);
                socket.Dispose();
            });
        }

        // Sends a text message; a socket that is not open drops it.
        public void Send(string message)
        {
            if (!open || message == null) return;
            outgoing.Writer.TryWrite(message);
        }

        // Closes the connection after what was sent before; OnClosed follows in a next frame.
        public void Close()
        {
            bool wasOpen = open;
            open = false;
            closing = true;
            outgoing.Writer.TryComplete();
            if (!wasOpen) stop.Cancel();
        }

        // Sends the messages in order, then the closing handshake when Close asked for it.
        async Task SendLoop()
        {
            try
            {
                await foreach (string message in outgoing.Reader.ReadAllAsync(stop.Token).ConfigureAwait(false))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, stop.Token).ConfigureAwait(false);
                }
                if (closing && socket.State == WebSocketState.Open)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closed", stop.Token).ConfigureAwait(false);
                    // A server that does not answer the handshake is let go after a while.
                    await Task.Delay(TimeSpan.FromSeconds(5), stop.Token).ConfigureAwait(false);
                    stop.Cancel();
                }
            }
            catch (Exception)
            {
                // The receive loop reports how the connection ended.
                if (closing) stop.Cancel();
            }
        }

        async Task ReceiveLoop()
        {
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop.Token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        ushort code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                        string reason = result.CloseStatusDescription ?? "";
                        if (socket.State == WebSocketState.CloseReceived)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                        }
                        End(() => OnClosed?.Invoke(this, code, reason));
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    // A binary message is gathered and then discarded. BestHTTP hands binary
                    // messages to an OnBinary event, which this class does not have.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                        PlayerLoop.Post(() => OnMessage?.Invoke(this, text));
                    }
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                if (stop.IsCancellationRequested) End(() => OnClosed?.Invoke(this, 1000, "Closed"));
                else End(() => OnError?.Invoke(this, e.Message));
            }
        }

        // The connection's end is reported once.
        void End(Action report)
        {
            if (Interlocked.Exchange(ref ended, 1) == 1) return;
            open = false;
            outgoing.Writer.TryComplete();
            PlayerLoop.Post(report);
        }
    }
}
