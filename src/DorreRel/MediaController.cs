/*
 * Assigns textures to RawImage components, either directly or through a download coroutine, and
 * uses a default profile image when the URL is empty. The image's hideFlags act as an ownership
 * marker: HideAndDontSave means the current texture is kept when replaced, while any other value
 * means it is destroyed before the swap.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace DorreRel
{
    public class MediaController : MonoBehaviour
    {
        public static MediaController instance;
        public Texture defaultProfileImage;
        void Start() {
            instance = this;
        }

        /// <summary>
        /// With isLocal true, the new texture is marked so it is kept on the next swap; with false,
        /// it is destroyed when replaced.
        /// </summary>
        public void setTexture(RawImage image, Texture texture, bool isLocal = true) {
            if (image.hideFlags != HideFlags.HideAndDontSave) {
                Destroy(image.texture);
            }

            image.texture = texture;
            image.hideFlags = isLocal ? HideFlags.HideAndDontSave : HideFlags.None;
        }

        public void loadImage(RawImage image, string url) {
            // Flags the shared default image so later swaps do not destroy it.
            if (url == "") {
                image.texture = defaultProfileImage;
                image.hideFlags = HideFlags.HideAndDontSave;
                return;
            }
            
            StartCoroutine(loadingImage(image, url));
        }

        IEnumerator loadingImage(RawImage rawImage, string url) {
            // The image stays transparent while loading and turns white only on success, so a
            // failed download leaves it invisible.
            rawImage.color = Color.clear;
            
            UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url);
            yield return uwr.SendWebRequest();
            
            if (uwr.isNetworkError || uwr.isHttpError) {
                Debug.Log("[MediaController] error: " + url);
                Debug.Log(uwr.error);
                yield break;
            }
            
            var texture = DownloadHandlerTexture.GetContent(uwr);
            // The image may be destroyed during the download, and Unity's null check then stops
            // the coroutine before the image is touched.
            if (rawImage == null) {
                yield break;
            }
            
            Debug.Log("[MediaController] loadImage url: " + url);
            if (rawImage.hideFlags != HideFlags.HideAndDontSave) {
                Destroy(rawImage.texture);
            }
            
            rawImage.texture = texture;
            // Marks the downloaded texture as owned, so the next setTexture or download destroys
            // it.
            rawImage.hideFlags = HideFlags.None;
            
            rawImage.color = Color.white;
            rawImage.transform.localScale = new Vector3(1,1,1);
        }
    }
}
