/*
 * Fills a grid of 2D creature thumbnails from two sources: image URLs stored under the
 * "_saved2DCreatures" ES3 key, and creature media fetched through UserContentManager. It also lets
 * the user preview a link and add it. Typing in the link field restarts a delayed check that
 * downloads the image for a preview, then enables or greys out the add button. Adding stores the
 * URL and downloads a thumbnail, and deleting removes matching panels and the stored URL. Each
 * thumbnail is fetched by a coroutine that shrinks large images and attaches the panel to the grid
 * only after its image arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace TeltaBex
{
    public class UIDnd2DCreaturesController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so other scripts reach this component through instance only after its
        /// Start has run.
        /// </summary>
        public static UIDnd2DCreaturesController instance;
        public MoveAndZoomFeature.MoveAndZoomController moveAndZoomController;
        public GameObject add2DCreatureWindow;
        public Transform monster2DGrid;
        public GameObject creature2DPrefab;
        public GameObject loading2DCreaturesText;
        public TMP_InputField creatureLinkInputField;
        public GameObject invalidLink;
        public GameObject loadingLinkText;
        public GameObject urlExistsText;
        public GameObject previewImageMask;
        public RawImage previewImage;
        public GameObject deleteCreatureButton;
        public Button addCreatureButton;
        public GameObject creature2DWindow;
        /// <summary>
        /// Handle of the running CheckIfImage coroutine, kept so that each input change can stop
        /// the previous check before starting a new one.
        /// </summary>
        Coroutine checkingLinkCoroutine;
        void Start()
        {
            instance = this;
        }

        /// <summary>
        /// Reuses the shared UploadManager window for creatures. The title and name fields of both
        /// the regular and toolbar copies are hidden, and the media type is set to "creature" after
        /// the window is shown or hidden.
        /// </summary>
        public void showUploadCustomCreatureWindow(bool isShow)
        {
            UploadManager.instance.customMediaTitleInputField.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaTitleInputFieldToolbar.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaNameText.transform.parent.gameObject.SetActive(false);
            UploadManager.instance.customMediaNameTextToolbar.transform.parent.gameObject.SetActive(false);

            UploadManager.instance.uploadCustomMediaTitleText.text = "custom creature";
            UploadManager.instance.uploadCustomMediaTitleTextToolbar.text = "custom creature";

            UploadManager.instance.showUploadCustomMediaWindow(isShow);
            UploadManager.instance.setMediaType("creature");
        }
        public void onTapUploadBackgroundFile()
        {
            UploadManager.instance.onTapUploadFile();
        }
        /// <summary>
        /// Closes both upload windows and rebuilds the grid from the saved URLs and the server
        /// media.
        /// </summary>
        public void refreshSelectCreatureWindow()
        {
            Debug.Log("refreshSelectCreatureWindow");
            UploadManager.instance.showUploadingInProgressWindow(false);
            UploadManager.instance.showUploadCustomMediaWindow(false);
            getCustomCreatures();
        }
        /// <summary>
        /// Local saved URLs are queued first, then server media are queued when the
        /// UserContentManager callback fires. The loading text is hidden once that callback has
        /// queued every download, not when the images actually arrive.
        /// </summary>
        public void getCustomCreatures()
        {
            Debug.Log("[UIDndCreatureController] getCustomCreature");
            loading2DCreaturesText.SetActive(true);
            clearContainer();
            load2DCreatures();

            UserContentManager.getUserContent("creature", new DorreRel.Delegate.MediasDelegate(delegate (List<Media> medias)
            {
                foreach (Media media in medias)
                {
                    loadCreatureMedia(media);
                    Debug.Log("[UIDndCreatureController] getCustomCreature: " + media.stringify());
                }

                loading2DCreaturesText.SetActive(false);
            }));
        }
        /// <summary>
        /// Panels built from server media carry both a URL and a mediaId, while panels built from
        /// saved URLs only get a URL.
        /// </summary>
        void loadCreatureMedia(Media media)
        {
            GameObject go = Instantiate(creature2DPrefab);
            go.GetComponent<Creature2DPanel>().creatureURL = media.url;
            go.GetComponent<Creature2DPanel>().mediaId = media.mediaId;
            StartCoroutine(loadOnlineImageToThumbnail(media.url, go, monster2DGrid));
        }
        /// <summary>
        /// Every grid child except the "add2DCreature" tile is destroyed, with its thumbnail
        /// texture. Destroy takes effect at end of frame, so the old children are still counted
        /// during this frame.
        /// </summary>
        void clearContainer()
        {
            Debug.Log("clearContainer");
            foreach (Transform child in monster2DGrid)
            {
                // The add tile is recognised only by its name, so any child not named exactly
                // "add2DCreature" is destroyed.
                if (child.name != "add2DCreature")
                {
                    // The thumbnail texture is created at runtime by loadOnlineImageToThumbnail.
                    // It is destroyed here explicitly because destroying the GameObject alone does
                    // not free it.
                    Destroy(child.GetComponent<Creature2DPanel>().imageTexture.texture);
                    Destroy(child.gameObject);
                }
            }
        }
        /// <summary>
        /// Opening the window locks camera movement and rebuilds the grid. Closing only unlocks the
        /// camera and leaves the grid as it is.
        /// </summary>
        public void showAdd2DCreatureWindow(bool isShow)
        {
            creature2DWindow.SetActive(isShow);
            Debug.Log("show 2D Window: " + isShow.ToString());
            if (!isShow)
            {
                moveAndZoomController.canMoveCamera = true;
                return;
            }

            moveAndZoomController.canMoveCamera = false;

            getCustomCreatures();
        }
        public void onTapAdd2dCreature()
        {
            // The duplicate check looks only at the locally saved URL list, not at server media
            // already shown in the grid.
            if(!isCreatureURLExist(creatureLinkInputField.text))
            {
                // The panel stays unparented until its image downloads, while the URL is saved
                // immediately without waiting for that download.
                GameObject go = Instantiate(creature2DPrefab);
                StartCoroutine(loadOnlineImageToThumbnail(creatureLinkInputField.text, go, monster2DGrid));
                saveOnlineItem(creatureLinkInputField.text);
                showAdd2DCreatureWindow(false);
            }
            else 
            {
                urlExistsText.SetActive(true);
            }
        }

        /// <summary>
        /// Loads the whole saved list from ES3 on each call and returns false when the key has
        /// never been written.
        /// </summary>
        bool isCreatureURLExist(string creatureURL)
        {
            if (ES3.KeyExists("_saved2DCreatures"))
            {
                List<string> saved2DCreatures = ES3.Load<List<string>>("_saved2DCreatures");
                if (saved2DCreatures.Contains(creatureURL))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The URL is appended only if it is absent, so the stored list never holds duplicates. The
        /// first save creates the key with a one-item list.
        /// </summary>
        void saveOnlineItem(string urlLink)
        {
            if (ES3.KeyExists("_saved2DCreatures"))
            {
                List<string> saved2DCreatures = ES3.Load<List<string>>("_saved2DCreatures");
                if (!saved2DCreatures.Contains(urlLink))
                {
                    saved2DCreatures.Add(urlLink);
                }
                ES3.Save<List<string>>("_saved2DCreatures", saved2DCreatures);
            }
            //no existing _saved2DCreatures list in ES3
            else
            {
                List<string> saved2DCreatures = new List<string>();
                saved2DCreatures.Add(urlLink);
                ES3.Save<List<string>>("_saved2DCreatures", saved2DCreatures);
            }
        }

        /// <summary>
        /// When no URL has ever been saved, this does nothing, including no clearing of the grid.
        /// </summary>
        public void load2DCreatures()
        {
            if (ES3.KeyExists("_saved2DCreatures"))
            {
                clear2dCeaturesGrid();
                foreach (string urlLink in ES3.Load<List<string>>("_saved2DCreatures"))
                {
                    GameObject go = Instantiate(creature2DPrefab);
                    go.GetComponent<Creature2DPanel>().creatureURL = urlLink;
                    StartCoroutine(loadOnlineImageToThumbnail(urlLink, go, monster2DGrid));
                }
            }
        }
        void clear2dCeaturesGrid()
        {
            foreach (Transform child in monster2DGrid)
            {
                if(child.name != "add2DCreature")
                {
                 Destroy(child.gameObject);
                }
            }
        }
        /// <summary>
        /// Downloads one image, shrinks it to a thumbnail, and only then parents the panel to the
        /// grid. As a result, grid order follows download completion, not request order. On a
        /// network or HTTP error only the error is logged and the panel is never parented.
        /// </summary>
        IEnumerator loadOnlineImageToThumbnail(string urlLink, GameObject panel, Transform panelParent)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(urlLink);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
            }
            else
            {
                Texture2D imageTexture = DownloadHandlerTexture.GetContent(request);
                int thumbnailWidth = imageTexture.width;
                int thumbnailHeight = imageTexture.height;

                // Images over 500 pixels on either side are cut to a tenth in each dimension. For
                // example, 1200x800 becomes 120x80 and 600x40 becomes 60x4, while 400x300 keeps
                // its size.
                if (imageTexture.width > 500 || imageTexture.height > 500)
                {
                    thumbnailWidth = imageTexture.width / 10;
                    thumbnailHeight = imageTexture.height / 10;
                }
                // Graphics.ConvertTexture scales the download into a smaller RGBA32 texture
                // without mipmaps. The full-size original is destroyed right after, so only the
                // thumbnail stays in memory.
                Texture2D compressed = new Texture2D(thumbnailWidth, thumbnailHeight, TextureFormat.RGBA32, false);
                Graphics.ConvertTexture(imageTexture, compressed);
                Destroy(imageTexture);

                panel.GetComponent<Creature2DPanel>().imageTexture.texture = compressed;
                panel.GetComponent<Creature2DPanel>().creatureURL = urlLink;
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position, so the grid places the panel.
                panel.transform.SetParent(panelParent, false);
                fitTexture(panel.GetComponent<Creature2DPanel>().imageTexture.gameObject, thumbnailWidth, thumbnailHeight);
            }
        }
        /// <summary>
        /// Stretches the image over its parent with zero offsets so the AspectRatioFitter alone
        /// decides its shape. The ratio is width over height, so 120x80 gives 1.5; the sizes arrive
        /// as floats, so the division is not truncated.
        /// </summary>
        void fitTexture(GameObject img, float width, float height)
        {
            float aspectRatio = width / height;
            
            img.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
            img.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            img.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            img.GetComponent<RectTransform>().anchorMax = Vector2.one;
            img.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }
        /// <summary>
        /// Every change hides both error messages. For non-empty text it stops any pending check
        /// and starts a new one, so a request goes out only once the text stays unchanged through
        /// the check's short wait.
        /// </summary>
        public void onCreatureLinkInputFieldValueChange(string s)
        {
            urlExistsText.SetActive(false);
            invalidLink.SetActive(false);
            if (creatureLinkInputField.text.Length < 1)
            {
                return;
            }
            if (checkingLinkCoroutine != null)
            {
                StopCoroutine(checkingLinkCoroutine);
            }
            checkingLinkCoroutine = StartCoroutine(CheckIfImage(creatureLinkInputField.text));
        }
        /// <summary>
        /// Hides the preview, shows the loading text, then waits until end of frame plus 0.25
        /// seconds. An edit during this wait stops the coroutine before any request is sent. A
        /// failed download disables and greys the add button and clears the preview. A successful
        /// one enables the button and shows the full downloaded texture, not a shrunk copy.
        /// </summary>
        IEnumerator CheckIfImage(string MediaUrl)
        {
            previewImageMask.SetActive(false);
            loadingLinkText.SetActive(true);
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.25f);
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
                loadingLinkText.SetActive(false);
                invalidLink.SetActive(true);
                addCreatureButton.GetComponent<RawImage>().color = new Color32(80, 80, 80, 255);
                addCreatureButton.enabled = false;
                previewImage.texture = null;
            }
            else
            {
                loadingLinkText.SetActive(false);
                invalidLink.SetActive(false);
                previewImageMask.SetActive(true);
                addCreatureButton.enabled = true;
                addCreatureButton.GetComponent<RawImage>().color = Color.white;
                previewImage.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                fitPreviewTexture(previewImage.texture.width, previewImage.texture.height);
            }
        }
        /// <summary>
        /// Applies the same stretch-and-fit as fitTexture, but to the preview RawImage.
        /// </summary>
        void fitPreviewTexture(float width, float height)
        {
            float aspectRatio = width / height;

            previewImage.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
            previewImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            previewImage.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            previewImage.GetComponent<RectTransform>().anchorMax = Vector2.one;
            previewImage.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Destroys every panel whose creatureURL matches, then removes the URL from the saved list
        /// and writes the list back. Because saveOnlineItem never stores duplicates, removing the
        /// first match clears the URL entirely.
        /// </summary>
        public void delete2DCreature(string urlLink)
        {
            foreach (Transform child in monster2DGrid)
            {
                if (child.name != "add2DCreature")
                {
                    if(child.GetComponent<Creature2DPanel>().creatureURL == urlLink)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }

            //save saved 2d creatures
            List<string> saved2DCreatures = ES3.Load<List<string>>("_saved2DCreatures");
            if (saved2DCreatures.Contains(urlLink))
            {
                saved2DCreatures.Remove(urlLink);
            }
            ES3.Save<List<string>>("_saved2DCreatures", saved2DCreatures);
        }
    }
}
