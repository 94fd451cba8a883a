/*
 * Lets the local player adjust their own green-screen video with three sliders (fade, scale and
 * spin) and sends the result over the network. Before the game starts, slider changes go straight
 * to the localVideo preview object. Once it starts, they go to the person image and related rects
 * under selfVideo, read from the DM sliders or the player sliders depending on role. Every handler
 * needs selfVideo to be non-null, and showLocalVideo(true) is what sets it here. On a 2D map,
 * slider moves turn camera panning off until onReleaseDrag sends the state and turns it back on.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using MoveAndZoomFeature;
using UnityEngine;
using UnityEngine.UI;


namespace TeltaBex
{
    public class GreenScreenPlayerController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null for any code that runs before this component's first
        /// Start.
        /// </summary>
        public static GreenScreenPlayerController instance;
        public GameObject localVideo;

        /// <summary>
        /// Resized to the screen each time the local video is shown, and used as the main camera's
        /// target while it is visible.
        /// </summary>
        public RenderTexture banubaRenderTexture;
        public GameObject deselectImage;
        public Transform greenScreenGroup;
        
        public Slider dmGreenScreenFadeSlider;
        public Slider dmGreenScreenScaleSlider;
        public Slider dmGreenScreenSpinSlider;
        
        public Slider playerGreenScreenFadeSlider;
        public Slider playerGreenScreenScaleSlider;
        public Slider playerGreenScreenSpinSlider;

        /// <summary>
        /// Target of the in-game slider handlers and of both send methods, each of which returns
        /// early while it is null; hiding the video does not clear it.
        /// </summary>
        public Transform selfVideo;

        // Start is called before the first frame update
        void Start()
        {
            instance = this;
        }

        public void showLocalVideo(bool isShow)
        {
            if (isShow)
            {
                localVideo.SetActive(true);
                // A created RenderTexture has to be released before its width and height can
                // change, then recreated at the new size, e.g. 1920x1080 on a 1920x1080 screen.
                banubaRenderTexture.Release();
                banubaRenderTexture.width = Screen.width;
                banubaRenderTexture.height = Screen.height;
                banubaRenderTexture.Create();
                // From here on the main camera draws into the render texture instead of the
                // screen.
                UIDndCameraController.instance.mainCamera.GetComponent<Camera>().targetTexture = banubaRenderTexture;
                selfVideo = localVideo.transform;
            }
            else
            {
                banubaRenderTexture.Release();
                localVideo.SetActive(false);
                // A null target sends the main camera's output back to the screen.
                UIDndCameraController.instance.mainCamera.GetComponent<Camera>().targetTexture = null;
            }
        }
        
        /// <summary>
        /// True from resetPlayerSliderValues until the end of that frame; while set, all three
        /// onAdjust handlers return without applying anything, so the slider values written by the
        /// reset don't reach the video.
        /// </summary>
        private bool _resetPlayerSliderValues;
        public void resetPlayerSliderValues()
        {
            _resetPlayerSliderValues = true;
            StartCoroutine(adjustingPlayerSliderValues());
        }

        /// <summary>
        /// Moves the player sliders to their defaults (fade 1, scale 1, spin 0) and waits for the
        /// end of the frame. It then clears the guard and writes the matching defaults directly to
        /// the preview: 320x180 size, no rotation, full alpha.
        /// </summary>
        private IEnumerator adjustingPlayerSliderValues()
        {
            playerGreenScreenFadeSlider.value  = 1f;
            playerGreenScreenScaleSlider.value = 1f;
            playerGreenScreenSpinSlider.value  = 0f;

            yield return new WaitForEndOfFrame();
            
            _resetPlayerSliderValues = false;
            localVideo.GetComponent<RectTransform>().sizeDelta  = new Vector2((float)320, (float)180);
            localVideo.transform.localEulerAngles = Vector3.zero;
            Color localVideoColor   = localVideo.transform.Find("personRawImage").GetComponent<RawImage>().color;
            localVideoColor.a = 1;
            localVideo.transform.Find("personRawImage").GetComponent<RawImage>().color = localVideoColor;
        }
        
        /// <summary>
        /// Scales against a 320x180 base: with slider 1.5 the person image and name text become
        /// 480x270, while both selfie move handles get width 320*1.5/1.75 ≈ 274.3 and height 270.
        /// Vector3 values lose z when assigned to sizeDelta.
        /// </summary>
        public void onAdjustGreenScreenScaleSlider()
        {
            if (selfVideo == null || _resetPlayerSliderValues) return;

            if (!UIDndGameController.instance.isGameStart)
            {
                adjustLocalVideoScale();
                return;
            }

            if (UIDndGameController.instance.isDungeonMaster)
            {
                selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RectTransform>().sizeDelta = new Vector3((float)320 * dmGreenScreenScaleSlider.value, (float)180 * dmGreenScreenScaleSlider.value, 1f);
                selfVideo.GetComponent<VideoProperty>().moveVideoLayoutSelfie.GetComponent<RectTransform>().sizeDelta = new Vector2((float)320 * dmGreenScreenScaleSlider.value/1.75f, (float)180 * dmGreenScreenScaleSlider.value);
                selfVideo.GetComponent<VideoProperty>().moveMapSelfie.GetComponent<RectTransform>().sizeDelta = new Vector2((float)320 * dmGreenScreenScaleSlider.value/1.75f, (float)180 * dmGreenScreenScaleSlider.value);
                selfVideo.GetComponent<VideoProperty>().characterNameText.GetComponent<RectTransform>().sizeDelta = new Vector3((float)320 * dmGreenScreenScaleSlider.value, (float)180 * dmGreenScreenScaleSlider.value, 1f);
                
                // Camera panning stays off until onReleaseDrag turns it back on.
                if (MapController.instance.is2DMap)
                {
                    MoveAndZoomController.instance.canMoveCamera = false;
                }
            }
            else
            {
                selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RectTransform>().sizeDelta = new Vector3((float)320 * playerGreenScreenScaleSlider.value, (float)180 * playerGreenScreenScaleSlider.value, 1f);
                selfVideo.GetComponent<VideoProperty>().moveVideoLayoutSelfie.GetComponent<RectTransform>().sizeDelta = new Vector2((float)320 * playerGreenScreenScaleSlider.value/1.75f, (float)180 * playerGreenScreenScaleSlider.value);
                selfVideo.GetComponent<VideoProperty>().moveMapSelfie.GetComponent<RectTransform>().sizeDelta = new Vector2((float)320 * playerGreenScreenScaleSlider.value/1.75f, (float)180 * playerGreenScreenScaleSlider.value);
                selfVideo.GetComponent<VideoProperty>().characterNameText.GetComponent<RectTransform>().sizeDelta = new Vector3((float)320 * playerGreenScreenScaleSlider.value, (float)180 * playerGreenScreenScaleSlider.value, 1f);
                
                if (MapController.instance.is2DMap)
                {
                    MoveAndZoomController.instance.canMoveCamera = false;
                }
            }
        }
        
        /// <summary>
        /// Pre-game path that resizes the whole preview object rather than the person image, and
        /// always uses the player slider.
        /// </summary>
        private void adjustLocalVideoScale()
        {
            localVideo.GetComponent<RectTransform>().sizeDelta = new Vector3((float)320 * playerGreenScreenScaleSlider.value, (float)180 * playerGreenScreenScaleSlider.value, 1f);
        }

        /// <summary>
        /// Sets the person image's z rotation in degrees straight from the slider; before the game,
        /// the whole preview object is rotated instead.
        /// </summary>
        public void onAdjustGreenScreenSpinSlider()
        {
            if (selfVideo == null || _resetPlayerSliderValues) return;
            if (!UIDndGameController.instance.isGameStart)
            {
                adjustLocalVideoRotate();
                return;
            }
            
            if (UIDndGameController.instance.isDungeonMaster)
            {
                selfVideo.GetComponent<VideoProperty>().personRawImage.localEulerAngles = new Vector3(0, 0, dmGreenScreenSpinSlider.value);
                
                if (MapController.instance.is2DMap)
                {
                    MoveAndZoomController.instance.canMoveCamera = false;
                }
            }
            else
            {
                selfVideo.GetComponent<VideoProperty>().personRawImage.localEulerAngles = new Vector3(0, 0, playerGreenScreenSpinSlider.value);
                
                if (MapController.instance.is2DMap)
                {
                    MoveAndZoomController.instance.canMoveCamera = false;
                }
            }
        }

        private void adjustLocalVideoRotate()
        {
            localVideo.transform.localEulerAngles = new Vector3(0, 0, playerGreenScreenSpinSlider.value);
        }

        /// <summary>
        /// Changes only the alpha channel of the image color and keeps RGB, with the same role
        /// split and pre-game path as the other handlers.
        /// </summary>
        public void onAdjustGreenScreenFadeSlider()
        {
            if (selfVideo == null || _resetPlayerSliderValues) return;
            if (!UIDndGameController.instance.isGameStart)
            {
                adjustLocalVideoFade();
                return;
            }

            Color personImageColor  = selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RawImage>().color;
            if (UIDndGameController.instance.isDungeonMaster)
            {
                personImageColor.a = dmGreenScreenFadeSlider.value;
                selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RawImage>().color = personImageColor;
                
                if (MapController.instance.is2DMap)
                {
                    MoveAndZoomController.instance.canMoveCamera = false;
                }
            }
            else
            {
                personImageColor.a = playerGreenScreenFadeSlider.value;
                selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RawImage>().color = personImageColor;
                
                if (MapController.instance.is2DMap)
                {
                    MoveAndZoomController.instance.canMoveCamera = false;
                }
            }
        }
        
        /// <summary>
        /// Needs a child named personRawImage under the preview object, which is looked up by name
        /// on each call.
        /// </summary>
        private void adjustLocalVideoFade()
        {
            Color localVideoColor   = localVideo.transform.Find("personRawImage").GetComponent<RawImage>().color;
            localVideoColor.a = playerGreenScreenFadeSlider.value;
            localVideo.transform.Find("personRawImage").GetComponent<RawImage>().color   = localVideoColor;
        }

        /// <summary>
        /// Pushes the current state to the network, then restores camera panning on a 2D map, which
        /// the adjust handlers had turned off.
        /// </summary>
        public void onReleaseDrag()
        {
            sendGreenScreenPlayerComponents();
            if (MapController.instance.is2DMap)
            {
                MoveAndZoomController.instance.canMoveCamera = true;
            }
        }

        /// <summary>
        /// Hides deselectImage and, for every child of greenScreenGroup tagged media, hides the
        /// rotate and scale handles and shows the selector.
        /// </summary>
        public void deselectImages()
        {
            deselectImage.SetActive(false);
            foreach (Transform child in greenScreenGroup)
            {
                if (child.tag == "media")
                {
                    child.GetComponent<CustomImage>().rotateIcon.SetActive(false);
                    child.GetComponent<CustomImage>().scaleIcon.SetActive(false);
                    child.GetComponent<CustomImage>().imageSelector.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Destroy takes effect after the current frame, so removing children while iterating
        /// greenScreenGroup does not disturb the loop. Children without the media tag are kept.
        /// </summary>
        public void clearImagesContainer()
        {
            foreach (Transform child in greenScreenGroup)
            {
                if (child.tag == "media")
                {
                    Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Does nothing without selfVideo or before the game starts. It sends the anchored position
        /// (a Vector2 widened with z 0), the person image's Euler angles, its size as x/y, and its
        /// alpha.
        /// </summary>
        public void sendGreenScreenPlayerComponents()
        {
            if (selfVideo == null || !UIDndGameController.instance.isGameStart)
            {
                return;
            }
            Vector3 gsPosition = selfVideo.GetComponent<RectTransform>().anchoredPosition;
            Vector3 gsRotation = selfVideo.GetComponent<VideoProperty>().personRawImage.localEulerAngles;
            Vector3 gsScale = selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RectTransform>().sizeDelta;
            float gsColor = selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RawImage>().color.a;

            DndNetworkController.instance.sendGreenScreenPlayerComponents(gsPosition, gsRotation, gsScale, gsColor);
        }

        /// <summary>
        /// Same payload as sendGreenScreenPlayerComponents, except that the position is the
        /// transform's local position instead of the RectTransform anchored position.
        /// </summary>
        public void sendGreenScreenPlayerMapComponents()
        {
            if (selfVideo == null || !UIDndGameController.instance.isGameStart)
            {
                return;
            }

            Vector3 mapGsPosition =selfVideo.transform.localPosition;
              Vector3 mapGsRotation = selfVideo.GetComponent<VideoProperty>().personRawImage.localEulerAngles;
              Vector3 mapGsScale    =  selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RectTransform>().sizeDelta;
              float   mapGsColor    =  selfVideo.GetComponent<VideoProperty>().personRawImage.GetComponent<RawImage>().color.a;

            DndNetworkController.instance.sendGreenScreenPlayerMapComponents(mapGsPosition, mapGsRotation, mapGsScale, mapGsColor);
        }
    }
}
