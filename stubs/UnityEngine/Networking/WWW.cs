// Stand-in for the engine's legacy WWW download: a real GET sent to the stand-in server, yielded on until done.
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        bool done;
        byte[] bytes = new byte[0];
        Texture2D downloaded;

        public WWW(string url)
        {
            Task.Run(async () =>
            {
                StubNetwork.Reply reply = await StubNetwork.GetAsync(url).ConfigureAwait(false);
                PlayerLoop.Post(() =>
                {
                    if (reply.Reached) bytes = reply.Data;
                    done = true;
                });
            });
        }

        public override bool keepWaiting => !done;

        // The downloaded image at the size its header gives; a failed download or bytes that are no image give the
        // engine's 8x8 placeholder.
        public Texture2D texture
        {
            get
            {
                if (!done) return Placeholder();
                if (downloaded == null)
                {
                    downloaded = new Texture2D(2, 2);
                    downloaded.LoadImage(bytes);
                }
                return downloaded;
            }
        }

        static Texture2D Placeholder()
        {
            var t = new Texture2D(2, 2);
            t.LoadImage(null);
            return t;
        }
    }
}
