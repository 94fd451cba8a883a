// Stand-in for the ProGIF player (PGif.iPlayGif): fetches the GIF through the network stand-in and calls back
// once, on the player loop's thread, with a texture of the width and height written in the GIF's header.
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public static class PGif
{
    // Plays the GIF at url on the given object under the given player name. onFirstFrame gets the texture;
    // onLoading and keepInStorage are taken as the callers pass them (null, false) and change nothing here.
    public static void iPlayGif(string url, GameObject target, string playerName, Action<Texture2D> onFirstFrame, Action<float> onLoading, bool keepInStorage)
    {
        bool hadTarget = !(target is null);
        Task.Run(async () =>
        {
            StubNetwork.Reply reply = await StubNetwork.GetAsync(url).ConfigureAwait(false);
            PlayerLoop.Post(() =>
            {
                if (hadTarget && target == null) return;
                if (!reply.Success)
                {
                    Debug.LogWarning("[PGif] could not load " + url + ": " + (reply.Error ?? "HTTP " + reply.StatusCode));
                    return;
                }
                var texture = new Texture2D(2, 2) { name = playerName ?? "" };
                if (!texture.LoadImage(reply.Data))
                {
                    Debug.LogWarning("[PGif] not a GIF: " + url);
                    return;
                }
                onFirstFrame?.Invoke(texture);
            });
        });
    }
}
