/*
 * Keeps the user's media lists, one per category, inside a single content dictionary stored under
 * a fixed key. Every change reads the whole dictionary, rebuilds one category's list and sends the
 * whole dictionary back. uploadFile reads a local file and asks for new content metadata. It then
 * rewrites the media's url to the returned remote url, uploads the bytes, and on success records
 * the media through addUserContent.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using DorreRel;

namespace TeltaBex
{
    public class UserContentManager
    {
        /// <summary>
        /// On entry media.url must be a local file path. The metadata callback overwrites it with
        /// the remote url.
        /// </summary>
        public static void uploadFile(Media media, string categoryIn)
        {
            Debug.Log("UserContentManager uploadFile filePath: " + media.url);

            // The file is read synchronously before any request, so a missing file throws before
            // anything is sent.
            byte[] fileBytes = File.ReadAllBytes(media.url);

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("bucket", "arealmugc");
            // The request always declares mp3, and the bytes are sent as audio/mp3, whatever the
            // local file's extension is.
            param.Add("extension", "mp3");

            NetworkAPIManager.newContent(param, delegate (Dictionary<string, object> contentMetaData)
            {
                // url is [bucket]/[file name]
                string urlIn = Parser.getString(contentMetaData, "url");
                media.url = urlIn;
                // For example, a url of "bucket/abc.mp3" gives the file name "abc.mp3", which
                // becomes the object name for the upload.
                string fileName = Path.GetFileName(urlIn);

                // addUserContent runs only when the upload succeeded.
                NetworkAPIManager.uploadBytes("arealmugc", "", fileName, fileBytes, "audio/mp3", delegate (bool isSuccess)
                {
                    Debug.Log("[UserContentManager] uploadBytes: " + isSuccess);
                    Debug.Log("[UserContentManager] uploadBytes urlIn: " + urlIn);
                    if (isSuccess)
                        addUserContent(media, categoryIn);
                });
            });
        }

        /// <summary>
        /// Inserts or replaces by mediaId within one category, keeping order. With [a, b, c] and a
        /// media whose id matches b, the list becomes [a, new b, c]. A media with id d gives [a, b,
        /// c, d]. If several entries share the id, each is replaced. When refreshList is true,
        /// matching category names refresh their selection window.
        /// </summary>
        public static void addUserContent(Media media, string categoryIn, bool refreshList = false)
        {
            Dictionary<string, object> userContent = new Dictionary<string, object>();

            NetworkAPIManager.getUserContent("teltabex", delegate (Dictionary<string, object> contentOut)
            {
                Debug.Log("[UserContentManager] addUserContent contentOut: " + Json.Serialize(contentOut));

                // The fetched dictionary replaces the empty one, so the other categories are sent
                // back as fetched.
                userContent = contentOut;

                Dictionary<string, object> mediaOut = media.getDictionary();

                List<Dictionary<string, object>> contentNew = new List<Dictionary<string, object>>();

                bool exist = false;
                // A missing or non-list category gives null, and the list then starts empty with
                // only this media.
                List<object> contents = Parser.getObject(contentOut, categoryIn) as List<object>;
                if (contents != null)
                {
                    // Each element is cast to a dictionary, so an element of any other type
                    // throws.
                    foreach (Dictionary<string, object> content in contents)
                    {
                        if (Parser.getString(content, "mediaId") != media.mediaId)
                            contentNew.Add(content);
                        else
                        {
                            exist = true;
                            contentNew.Add(mediaOut);
                        }
                    }
                }

                if (!exist)
                    contentNew.Add(mediaOut);

                // Only this category's list is replaced before the whole dictionary is written
                // back.
                userContent[categoryIn] = contentNew;

                Debug.Log("[UserContentManager] addUserContent userContent: " + Json.Serialize(userContent));

                NetworkAPIManager.addUserContent("teltabex", userContent, delegate (bool isSuccess)
                {
                    Debug.Log("UserContentManager addUserContent success");

                    // A category without a branch here refreshes nothing, even when refreshList is
                    // true.
                    if (categoryIn == "music" && refreshList)
                        UploadManager.instance.refreshSelectAudioWindow();
                    else if (categoryIn == "background" && refreshList)
                        UIDndBackgroundController.instance.refreshSelectBackgroundWindow();
                    else if (categoryIn == "creature" && refreshList)
                        UIDnd2DCreaturesController.instance.refreshSelectCreatureWindow();
                    else if (categoryIn == "image" && refreshList)
                        UIDndImagesController.instance.refreshSelectImageWindow();
                    else if (categoryIn == "map" && refreshList)
                        UIDndMapController.instance.refreshSelectMapWindow();
                }
                ,delegate (string error)
                {
                    Debug.Log("UserContentManager addUserContent error");
                });
            }, delegate (string error)
            {
                
            });
        }

        /// <summary>
        /// Keeps only entries whose mediaId differs, so every entry with the media's id is removed.
        /// If none match, the list is written back unchanged. No window is refreshed afterwards.
        /// </summary>
        public static void removeUserContent(Media media, string categoryIn)
        {
            Dictionary<string, object> userContent = new Dictionary<string, object>();

            NetworkAPIManager.getUserContent("teltabex", delegate (Dictionary<string, object> contentOut)
            {
                Debug.Log("[UserContentManager] removeUserContent contentOut: " + Json.Serialize(contentOut));

                userContent = contentOut;

                List<object> contents = Parser.getObject(contentOut, categoryIn) as List<object>;

                List<Dictionary<string, object>> contentNew = new List<Dictionary<string, object>>();

                foreach (Dictionary<string, object> content in contents)
                {
                    if (Parser.getString(content, "mediaId") != media.mediaId)
                        contentNew.Add(content);
                }

                userContent[categoryIn] = contentNew;

                Debug.Log("[UserContentManager] removeUserContent userContent: " + Json.Serialize(userContent));

                NetworkAPIManager.addUserContent("teltabex", userContent, delegate (bool isSuccess)
                {
                    Debug.Log("UserContentManager addUserContent success");
                }
                , delegate (string error)
                {
                    Debug.Log("UserContentManager addUserContent error");
                });
            }, delegate (string error)
            {
                Debug.Log("[UserContentManager] removeUserContent error");
            });
        }

        /// <summary>
        /// Turns one category's entries into Media objects, each built with false as the second
        /// argument. A missing category yields an empty list. The error handler is empty, so
        /// onSuccess is not called when the fetch fails.
        /// </summary>
        public static void getUserContent(string categoryIn, DorreRel.Delegate.MediasDelegate onSuccess)
        {
            Dictionary<string, object> userContent = new Dictionary<string, object>();

            NetworkAPIManager.getUserContent("teltabex", delegate (Dictionary<string, object> contentOut)
            {
                Debug.Log("[UserContentManager] getUserContent contentOut: " + Json.Serialize(contentOut));

                userContent = contentOut;

                List<Media> medias = new List<Media>();
                List<object> contents = Parser.getObject(contentOut, categoryIn) as List<object>;

                if (contents == null)
                {
                    onSuccess(medias);
                    return;
                }

                foreach (Dictionary<string, object> content in contents)
                {
                    Media media = new Media(content, false);
                    medias.Add(media);
                }

                Debug.Log("[UserContentManager] getUserContent userContent: " + Json.Serialize(userContent));

                onSuccess(medias);
            }, delegate (string error)
            {
                
            });
        }
    }
}
