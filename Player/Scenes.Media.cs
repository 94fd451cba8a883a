using TeltaBex;
using TMPro;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        // The tabletop's media: the shared upload, select and delete windows held closed, the title fields and upload
        // buttons wired as the saved scene wires them, and the image prefabs tagged as the lists read them back.
        static void MediaWindows()
        {
            Hide<UploadManager>("selectCustomMediaWindow", "selectCustomMediaToolbarWindow", "uploadCustomMediaWindow", "uploadCustomMediaToolbarWindow",
                "uploadingWindow", "uploadingToolbarWindow", "deleteCustomMediaWindow", "deleteCustomMediaWindowToolbar");
            Loaded(() =>
            {
                // The title field and its label each sit in a group of their own, which the windows of untitled media hide.
                UploadManager upload = Object.FindObjectOfType<UploadManager>(true);
                foreach (Transform field in new[] { upload.customMediaTitleInputField.transform, upload.customMediaTitleInputFieldToolbar.transform,
                    upload.customMediaNameText.transform, upload.customMediaNameTextToolbar.transform })
                {
                    GameObject group = Add(field.name + "Group");
                    group.transform.SetParent(upload.transform, false);
                    field.SetParent(group.transform, false);
                }
                foreach (TMP_InputField title in new[] { upload.customMediaTitleInputField, upload.customMediaTitleInputFieldToolbar })
                {
                    title.onValueChanged.AddListener(text => upload.onInputFieldTextValueChange(title));
                }
                upload.uploadMediaButton.onClick.AddListener(upload.onTapUploadFile);
                upload.uploadMediaButtonToolbar.onClick.AddListener(upload.onTapUploadFile);
                // The picked music's panels and the "more" background, item and map panels, in-app and in the toolbar, each sit in
                // a frame that lights up when an uploaded or linked one is picked.
                UIDndPlayerPanelController panels = Object.FindObjectOfType<UIDndPlayerPanelController>();
                foreach (Transform panel in new[] { panels.customAudioPanel, panels.customAudioPanelTooolbar, panels.moreBackgroundPanel, panels.moreItemPanel,
                    panels.moreMapPanel, panels.moreToolbarBackgroundPanel, panels.moreToolbarItemPanel, panels.moreToolbarMapPanel })
                {
                    GameObject frame = Add(panel.name + "Frame", typeof(UnityEngine.UI.RawImage));
                    frame.transform.SetParent(panel.parent, false);
                    panel.SetParent(frame.transform, false);
                }
                UIDndImagesController images = Object.FindObjectOfType<UIDndImagesController>();
                images.imagePrefab.tag = "media";
                images.imagePanelPrefab.tag = "media";
                // Each image's aspect fitter is the one on its picture.
                CustomImagePanel thumbnail = images.imagePanelPrefab.GetComponent<CustomImagePanel>();
                thumbnail.aspctRatio = thumbnail.imageTexture.GetComponent<UnityEngine.UI.AspectRatioFitter>();
                CustomImage image = images.imagePrefab.GetComponent<CustomImage>();
                image.aspctRatio = image.customImageTexture.GetComponent<UnityEngine.UI.AspectRatioFitter>();
                // Its resize and rotate handles size and turn the image itself and send that when their drag ends.
                ScaleUI resize = image.scaleIcon.GetComponent<ScaleUI>();
                resize.isCustomImage = true;
                resize.customImage = image;
                resize.tarToScale = image.GetComponent<RectTransform>();
                resize.imageSelector = image.imageSelector.GetComponent<RectTransform>();
                RotateUI rotate = image.rotateIcon.GetComponent<RotateUI>();
                rotate.isCustomImage = true;
                rotate.customImage = image;
                rotate.tarToRotate = image.GetComponent<RectTransform>();
            });
            RightClickMenus();
        }

        // The right-click ring menu over the media (Delete, Copy) and the list of dragged items it keeps in step; the
        // ring's pieces as its saved asset lists them.
        static void RightClickMenus()
        {
            Add("UIScrollViewController", typeof(RightClickMenu.UIScrollViewController));
            Add("ItemListController", typeof(RightClickMenu.ItemListController));
            Loaded(() =>
            {
                RightClickMenu.UIScrollViewController menus = Object.FindObjectOfType<RightClickMenu.UIScrollViewController>();
                foreach (RightClickMenu.RingMenu ring in new[] { menus.mainMenuPrefab, menus.ToolBarRingPrefab })
                {
                    ring.Data.elements = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(new[] { "Delete", "Close", "Copy" }, name =>
                    {
                        RightClickMenu.ScrollViewElement element = ScriptableObject.CreateInstance<RightClickMenu.ScrollViewElement>();
                        element.Name = name;
                        return element;
                    }));
                }
                // The media that a right click reaches: the library's thumbnails (flagged by kind where they are listed),
                // the creatures and the images on the shared scene.
                UIDndImagesController images = Object.FindObjectOfType<UIDndImagesController>();
                GameObject more = Object.FindObjectOfType<UIDungeonMasterController>().moreItemPrefab.GetComponent<MoreItemSelection>().gameObject;
                more.transform.GetChild(0).Find("thing").GetComponent<UnityEngine.UI.RawImage>();
                RightClickable(more, more.transform.GetChild(0).gameObject);
                RightClickable(images.imagePanelPrefab.GetComponent<CustomImagePanel>().gameObject, images.imagePanelPrefab).isCustomImagePanel = true;
                RightClickable(images.imagePrefab.GetComponent<CustomImage>().gameObject, images.imagePrefab).isCustomImage = true;
                GameObject creature = Object.FindObjectOfType<UIDnd2DCreaturesController>().creature2DPrefab.GetComponent<Creature2DPanel>().gameObject;
                RightClickable(creature, creature).is2DCreature = true;
                // The shared scene's images are drawn by the game camera, on the plane in front of it where they are dropped.
                Canvas shared = Object.FindObjectOfType<GreenScreenPlayerController>().greenScreenGroup.gameObject.AddComponent<Canvas>();
                shared.renderMode = RenderMode.ScreenSpaceCamera;
                shared.worldCamera = Object.FindObjectOfType<UIDndCameraController>().gameCamera;
            });
        }

        // The part of a prefab that takes a right click: a picture of its own, with the pictures laid over it letting the click through.
        static RightClickMenu.RightClickable RightClickable(GameObject prefab, GameObject clickable)
        {
            foreach (UnityEngine.UI.Graphic picture in prefab.GetComponentsInChildren<UnityEngine.UI.Graphic>(true)) picture.raycastTarget = false;
            (clickable.GetComponent<UnityEngine.UI.Graphic>() ?? clickable.GetComponent<UnityEngine.UI.Image>()).raycastTarget = true;
            return clickable.GetComponent<RightClickMenu.RightClickable>();
        }
    }
}
