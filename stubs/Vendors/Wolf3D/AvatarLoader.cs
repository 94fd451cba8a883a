// Stand-in for the Ready Player Me avatar SDK's loader: fetches the avatar's address through the network
// stand-in and, when it answers, calls both callbacks on the player loop's thread with a new GameObject.
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Wolf3D.ReadyPlayerMe.AvatarSDK
{
    public class AvatarLoader
    {
        // onImported gets the new avatar object first, then onLoaded gets it with its metadata. A failed
        // download logs an error and calls neither.
        public void LoadAvatar(string url, Action<GameObject> onImported, Action<GameObject, AvatarMetaData> onLoaded)
        {
            Task.Run(async () =>
            {
                StubNetwork.Reply reply = await StubNetwork.GetAsync(url).ConfigureAwait(false);
                PlayerLoop.Post(() =>
                {
                    if (!reply.Success)
                    {
                        Debug.LogError("[AvatarLoader] could not load the avatar " + url + ": " + (reply.Error ?? "HTTP " + reply.StatusCode));
                        return;
                    }
                    var avatar = new GameObject(NameOf(url));
                    onImported?.Invoke(avatar);
                    onLoaded?.Invoke(avatar, new AvatarMetaData());
                });
            });
        }

        // The avatar is named after its file, without the extension.
        static string NameOf(string url)
        {
            string path = url ?? "";
            int query = path.IndexOfAny(new[] { '?', '#' });
            if (query >= 0) path = path.Substring(0, query);
            string file = path.Substring(path.LastIndexOf('/') + 1);
            int dot = file.LastIndexOf('.');
            return dot > 0 ? file.Substring(0, dot) : file;
        }
    }

    // What the SDK tells of a loaded avatar; no caller reads any of it.
    public class AvatarMetaData
    {
    }
}
