/*
 * Shows one custom image as a thumbnail that can be picked up and placed with the mouse. For a
 * GIF, Start asks PGif to play imageURL once. On the first texture delivered, it assigns the
 * texture and hands its dimensions to fitTexture, which sets the aspect ratio and stretches the
 * image to fill its parent. Tapping copies the texture, aspect ratio and URL to the images
 * controller and turns on its follow-mouse mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    /// <summary> Custom images panel thumbnails. </summary>
    public class CustomImagePanel : MonoBehaviour
    {
        public bool isGif;

        public RawImage imageTexture;
        public string imageURL;
        public string mediaId;

        public AspectRatioFitter aspctRatio;

        bool _isPlayGif;
        bool _initGif;

        void Start()
        {
            if (!_isPlayGif && isGif)
            {
                PGif.iPlayGif(imageURL, gameObject, mediaId, ((Texture2D finalGif) =>
                {
                    if (!_initGif)
                    {
                        int _w = finalGif.width;
                        int _h = finalGif.height;

                        imageTexture.texture = finalGif;

                        // This native size does not last: fitTexture then zeroes sizeDelta against
                        // stretched anchors.
                        imageTexture.GetComponent<RectTransform>().sizeDelta = new Vector2(finalGif.width, finalGif.height);

                        // If either side is above 500, both are divided by 5, e.g. 1000 by 600
                        // becomes 200 by 120. Only their ratio is used, so the result changes only
                        // by integer rounding.
                        if (finalGif.width > 500 || finalGif.height > 500)
                        {
                            _w = finalGif.width / 5;
                            _h = finalGif.height / 5;
                        }

                        fitTexture(imageTexture.gameObject, _w, _h);

                        _initGif = true;
                    }
                    return;
                }), null, false);

                _isPlayGif = true;
            }
        }

        /// <summary> Fit textures for each img. </summary>
        void fitTexture(GameObject img, float width, float height)
        {
            float aspect = width / height;
            img.GetComponent<AspectRatioFitter>().aspectRatio = aspect;
            img.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            img.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            img.GetComponent<RectTransform>().anchorMax = Vector2.one;
            img.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

            Debug.Log("play gif");
        }

        public void onTapCustomImage()
        {
            UIDndImagesController.instance.textureFollowMouse.gameObject.SetActive(true);
            UIDndImagesController.instance.textureFollowMouse.texture = imageTexture.texture;
            UIDndImagesController.instance.textureFollowMouse.GetComponent<AspectRatioFitter>().aspectRatio = aspctRatio.aspectRatio;
            UIDndImagesController.instance.isFollowMouse = true;
            UIDndImagesController.instance.currentMediaUrl = imageURL;
        }
    }
}
