/*
 * Places a media image on the game board that only the dungeon master can select, move and share.
 * For a GIF, Start asks PGif to play mediaUrl once. On the first texture the callback delivers, it
 * assigns the texture, sets the aspect ratio, resets the size to initWidth by initHeight and
 * brings the image to the front. Dragging is a three-step sequence: OnBeginDrag caches the
 * RectTransform and the cursor-to-image offset, OnDrag moves the image by that offset, and
 * OnEndDrag sends the anchored position, rotation and size through the network controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace TeltaBex
{
    public class CustomImage : MonoBehaviour
    {
        public bool isGif;

        public RawImage customImageTexture;
        public AspectRatioFitter aspctRatio;

        public string mediaId = "";
        public string mediaUrl = "";

        public GameObject imageSelector;

        public GameObject rotateIcon;
        public GameObject scaleIcon;

        public float initWidth;
        public float initHeight;

        public RectTransform tar;

        Vector2 dragOffset;

        Vector2 clampSize;

        /// <summary>
        /// _isPlayGif stops Start from starting playback twice; _initGif limits the callback's
        /// setup to its first call, even if the callback is invoked again.
        /// </summary>
        bool _isPlayGif;
        bool _initGif;

        void Start()
        {
            if (!_isPlayGif && isGif)
            {
                PGif.iPlayGif(mediaUrl, gameObject, mediaId, (Texture2D finalGif) =>
                {
                    if (!_initGif)
                    {
                        customImageTexture.texture = finalGif;

                        // Float casts avoid integer division: a 400 by 300 GIF gives 1.333 rather
                        // than 1.
                        float aspect = (float)finalGif.width / (float)finalGif.height;
                        aspctRatio.aspectRatio = aspect;

                        customImageTexture.GetComponent<RectTransform>().sizeDelta = new Vector2(initWidth, initHeight);

                        transform.SetAsLastSibling();

                        _initGif = true;
                    }
                    return;
                }, null, false);

                _isPlayGif = true;
            }
        }

        public void onTapImageSelection(bool isShow)
        {
            if (!UIDndGameController.instance.isDungeonMaster) return;

            if (isShow)
            {
                GreenScreenPlayerController.instance.deselectImage.SetActive(true);
                imageSelector.SetActive(false);

                rotateIcon.SetActive(true);
                scaleIcon.SetActive(true);

                transform.SetAsLastSibling();
            }
        }

        #region Moving...
        public void OnBeginDrag()
        {
            if (!UIDndGameController.instance.isDungeonMaster) return;

            // tar is only assigned here, so OnDrag depends on OnBeginDrag having run first for
            // this drag.
            tar = GetComponent<RectTransform>();

            Vector3 MousePos = Input.mousePosition;
            MousePos.z = 100.0f; //Plane Distance to Camera
            Vector3 TargetPos = UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(MousePos);
            // The offset keeps the grabbed point under the cursor: a cursor at x 5 over an image
            // at x 3 gives offset 2, and OnDrag then places the image 2 units left of the cursor.
            dragOffset = new Vector2(TargetPos.x - tar.position.x, TargetPos.y - tar.position.y);
            transform.SetAsLastSibling();
        }

        public void OnDrag()
        {
            if (!UIDndGameController.instance.isDungeonMaster) return;

            Vector3 MousePos = Input.mousePosition;
            MousePos.z = 100.0f;
            Vector3 TargetPos = UIDndCameraController.instance.gameCamera.ScreenToWorldPoint(MousePos);
            tar.position = new Vector2(TargetPos.x - dragOffset.x, TargetPos.y - dragOffset.y);
            tar.localPosition = new Vector3(tar.localPosition.x, tar.localPosition.y, 0);//UI no issue.
        }

        public void OnEndDrag()
        {
            if (!UIDndGameController.instance.isDungeonMaster) return;

            Debug.Log("Pos On End Drag");

            sendImageTransforms();
        }

        public void sendImageTransforms()
        {
            if (!UIDndGameController.instance.isDungeonMaster) return;

            // anchoredPosition is a Vector2, so the sent position always has z 0.
            Vector3 _pos = GetComponent<RectTransform>().anchoredPosition;
            Vector3 _rot = transform.localEulerAngles;
            float _sizeX = GetComponent<RectTransform>().sizeDelta.x;
            float _sizeY = GetComponent<RectTransform>().sizeDelta.y;

            DndNetworkController.instance.sendAdjustImageTransform(mediaId, mediaUrl, _pos, _rot, _sizeX, _sizeY);
        }
        #endregion
    }
}
