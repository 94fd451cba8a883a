/*
 * Loads an animated image for one selection item through PGif and shows it in a RawImage. loadGif
 * starts a coroutine that waits for the end of the frame and then starts playback. The callback
 * acts only on the first texture it receives: it enables the button, shows the texture and moves
 * the item to the end of its siblings.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TeltaBex
{
    public class MoreItemSelection : MonoBehaviour
    {
        public Button panelSelection;
        public RawImage imageTexture;
        public string mediaId;
        public string mediaUrl;
        private bool _isPlayGif;
        private bool _initGif = false;

        public void loadGif()
        {
            StartCoroutine(loadingGif());
        }

        private IEnumerator loadingGif()
        {
            yield return new WaitForEndOfFrame();
            // _isPlayGif makes repeat calls to loadGif start playback only once, and _initGif
            // makes the callback's setup run once even if it is called again.
            if (!_isPlayGif)
            {
                PGif.iPlayGif(mediaUrl, gameObject, mediaId, (texture2D =>
                {
                    if (!_initGif)
                    {
                        panelSelection.interactable = true;
                        imageTexture.texture = texture2D;
                        float ratio = (float)texture2D.width / texture2D.height;

                        transform.SetAsLastSibling();
                        _initGif = true;
                    }
                }), null, false);
                _isPlayGif = true;
            }
        }
    }    
} 
