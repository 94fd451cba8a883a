// Stand-in for the engine's UnityWebRequest and its Texture and Multimedia helpers: real GET requests sent to
// the stand-in server on a background task, finished on the player loop's thread in a next frame.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // Done (isDone) once the request has finished and its results are set; a coroutine that yields it resumes then.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        readonly string address;
        readonly DownloadHandler handler;
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        bool done;
        string connectionError;
        long status;
        string reason = "";
        bool disposed;

        UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            address = url;
            handler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        internal static UnityWebRequest Get(string uri, DownloadHandler downloadHandler) => new UnityWebRequest(uri, downloadHandler);

        public DownloadHandler downloadHandler => handler;

        // No answer came (refused, unreachable, aborted, missing file).
        public bool isNetworkError => done && connectionError != null;

        // An answer came with a status of 400 or more.
        public bool isHttpError => done && connectionError == null && status >= 400;

        public string error
        {
            get
            {
                if (!done) return null;
                if (connectionError != null) return connectionError;
                return status >= 400 ? "HTTP/1.1 " + status + " " + reason : null;
            }
        }

        // Starts the request; it can be sent once.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            operation = new UnityWebRequestAsyncOperation();
            CancellationToken token = abort.Token;
            Task.Run(async () =>
            {
                StubNetwork.Reply reply = await StubNetwork.GetAsync(address, token).ConfigureAwait(false);
                PlayerLoop.Post(() => Finish(reply));
            });
            return operation;
        }

        // The engine's older name for SendWebRequest.
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        void Finish(StubNetwork.Reply reply)
        {
            if (reply.Reached)
            {
                status = reply.StatusCode;
                reason = reply.ReasonPhrase;
                handler.Receive(reply.Data, address);
            }
            else
            {
                connectionError = reply.Error ?? "Cannot connect to destination host";
            }
            done = true;
            operation.Complete();
        }

        // Aborts a request still in flight; it then ends as a network error.
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (!done) abort.Cancel();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.Get(uri, new DownloadHandlerTexture());
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => UnityWebRequest.Get(uri, new DownloadHandlerAudioClip(audioType));
    }
}
