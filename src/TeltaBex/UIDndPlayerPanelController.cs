/*
 * Holds the selections made on a player panel (target user, background, map, music, weather, item
 * and a condition list) and sends them to players through DndNetworkController when they are
 * applied. Nearly every UI method picks one of two parallel widget sets: the toolbar set when
 * DndConfig.IS_TRANSPARENT_WINDOW is true, and the window set otherwise. Both sets must therefore
 * be wired in the inspector. onTapCategory leaves at most one category group of the current set
 * active. That active group then decides what onTapApply sends and what onTapClearEffects wipes.
 * Clearing resets the chosen category's state and schedules onTapApply a quarter second later, so
 * the emptied selection is also sent out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeltaBex
{
    public class UIDndPlayerPanelController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so code that reads it before this component's Start has run gets null
        /// or an earlier instance.
        /// </summary>
        public static UIDndPlayerPanelController instance;
        public Texture blackOverlay;
        /// <summary>
        /// The value "all" makes onTapApply broadcast to every player. Any other value is passed
        /// through as the target user id.
        /// </summary>
        public string userIdSelected = "all";
        public string backgroundSelected;
        /// <summary>
        /// Sent by the item apply paths and reset to an empty string when the items category is
        /// cleared.
        /// </summary>
        [HideInInspector] public string itemSelected;
        public string mapSelected;
        public string musicSelected;
        [HideInInspector] public string shortcutSelected;
        public string weatherSelected;
        /// <summary>
        /// updateConditionsList keeps each condition in this list at most once. It is sent as an
        /// array by the condition apply paths and emptied by onTapClearEffects.
        /// </summary>
        [HideInInspector] public List<string> conditionsSelected;

        /// <summary>
        /// Window widget set, used when DndConfig.IS_TRANSPARENT_WINDOW is false. Each field here
        /// has a toolbar counterpart below.
        /// </summary>
        [Header("Window")]
        public Transform customAudioPanel;
        public TextMeshProUGUI moreThingText;
        public Transform moreBackgroundPanel;
        public Transform moreItemPanel;
        public Transform moreMapPanel;
        public GameObject moreThingWindow;
        public GameObject moreBackgroundScrollView;
        public Transform moreBackgroundsContainer;
        public GameObject moreItemScrollView;
        public Transform moreItemsContainer;
        public GameObject moreMapsScrollView;
        public Transform moreMapsContainer;

        /// <summary>
        /// Toolbar widget set, used when DndConfig.IS_TRANSPARENT_WINDOW is true. It mirrors the
        /// window set field for field.
        /// </summary>
        [Header("Toolbar")]
        public Transform customAudioPanelTooolbar;
        public TextMeshProUGUI moreToolbarThingText;
        public Transform moreToolbarBackgroundPanel;
        public Transform moreToolbarItemPanel;
        public Transform moreToolbarMapPanel;
        public GameObject moreToolbarThingWindow;
        public GameObject moreToolbarBackgroundScrollView;
        public Transform moreToolbarBackgroundsContainer;
        public GameObject moreToolbarItemScrollView;
        public Transform moreToolbarItemsContainer;
        public GameObject moreToolbarMapsScrollView;
        public Transform moreToolbarMapsContainer;

        [Space(10)]
        public GameObject clearEffectsWindow;
        public GameObject clearEffectsToolbarWindow;

        [Space(10)]
        public RawImage environmentsTab;
        public RawImage imagesTab;
        public RawImage conditionsTab;
        public RawImage environmentsToolbarTab;
        public RawImage imagesToolbarTab;
        public RawImage conditionsToolbarTab;

        [Space(10)]
        public GameObject environmentsGroup;
        public GameObject imagesGroup;
        public GameObject conditionsGroup;
        public GameObject environmentsToolbarGroup;
        public GameObject imagesToolbarGroup;
        public GameObject conditionsToolbarGroup;

        /// <summary>
        /// These textures are swapped onto the tab RawImages to mark which category tab is
        /// selected.
        /// </summary>
        public Texture selectedCategoryButtonTexture;
        public Texture unselectedCategoryButtonTexture;

        void Start()
        {
            instance = this;
        }

        /// <summary>
        /// Resets every tab and group of the current set first, so at most one group is left
        /// visible. For example, "items" in transparent mode unselects all three toolbar tabs, then
        /// activates imagesToolbarGroup and gives imagesToolbarTab the selected texture. An
        /// unrecognised string leaves every group hidden, and onTapApply then sends nothing.
        /// </summary>
        public void onTapCategory(string category)
        {
            deselectCategories();

            switch (category)
            {
                case "environments":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        environmentsToolbarGroup.SetActive(true);
                        environmentsToolbarTab.texture = selectedCategoryButtonTexture;
                    }
                    else
                    {
                        environmentsGroup.SetActive(true);
                        environmentsTab.texture = selectedCategoryButtonTexture;
                    }
                    break;
                case "items":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        imagesToolbarGroup.SetActive(true);
                        imagesToolbarTab.texture = selectedCategoryButtonTexture;
                    }
                    else
                    {
                        imagesGroup.SetActive(true);
                        imagesTab.texture = selectedCategoryButtonTexture;
                    }
                    break;
                case "conditions":
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        conditionsToolbarGroup.SetActive(true);
                        conditionsToolbarTab.texture = selectedCategoryButtonTexture;
                    }
                    else
                    {
                        conditionsGroup.SetActive(true);
                        conditionsTab.texture = selectedCategoryButtonTexture;
                    }
                    break;
            }
        }

        /// <summary>
        /// Touches only the widget set of the current mode. The other set keeps whatever state it
        /// had.
        /// </summary>
        void deselectCategories()
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                environmentsToolbarTab.texture = unselectedCategoryButtonTexture;
                imagesToolbarTab.texture = unselectedCategoryButtonTexture;
                conditionsToolbarTab.texture = unselectedCategoryButtonTexture;

                environmentsToolbarGroup.SetActive(false);
                imagesToolbarGroup.SetActive(false);
                conditionsToolbarGroup.SetActive(false);
            }
            else
            {
                environmentsTab.texture = unselectedCategoryButtonTexture;
                imagesTab.texture = unselectedCategoryButtonTexture;
                conditionsTab.texture = unselectedCategoryButtonTexture;

                environmentsGroup.SetActive(false);
                imagesGroup.SetActive(false);
                conditionsGroup.SetActive(false);
            }
        }

        /// <summary>
        /// Turns off the highlight RawImage on the panel's parent and covers its "thing" child with
        /// blackOverlay. The panel must have a direct child named "thing" and a parent with a
        /// RawImage, or the lookup throws.
        /// </summary>
        public void unselectMorePanel(GameObject morePanel)
        {
            morePanel.transform.parent.GetComponent<RawImage>().enabled = false;
            morePanel.transform.Find("thing").GetComponent<RawImage>().texture = blackOverlay;
        }

        public void hideMoreThingWindow()
        {
            showMoreThingWindow(false);
        }

        /// <summary>
        /// hideAllMoreScrollViews hides all six scroll views in both sets before panelType reveals
        /// one. An empty or unrecognised panelType, as passed by hideMoreThingWindow, therefore
        /// leaves them all hidden. The title text is set to a plural label that matches the
        /// revealed view.
        /// </summary>
        public void showMoreThingWindow(bool isShow, string panelType = "")
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                moreToolbarThingWindow.SetActive(isShow);
            }
            else
            {
                moreThingWindow.SetActive(isShow);
            }

            // Hotkeys are blocked while the window is open and enabled again when it is hidden.
            UIDndHotkeyController.instance.canHotkey = !isShow;

            hideAllMoreScrollViews();

            if (panelType == "background")
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    moreToolbarThingText.text = "backgrounds";
                    moreToolbarBackgroundScrollView.gameObject.SetActive(true);
                }
                else
                {
                    moreThingText.text = "backgrounds";
                    moreBackgroundScrollView.gameObject.SetActive(true);
                }
            }
            // Unlike the "background" check above, this starts an if/else-if chain. The panelType
            // values exclude each other, so at most one branch runs either way.
            if (panelType == "item")
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    moreToolbarThingText.text = "items";
                    moreToolbarItemScrollView.gameObject.SetActive(true);
                }
                else
                {
                    moreThingText.text = "items";
                    moreItemScrollView.gameObject.SetActive(true);
                }
            }
            else if (panelType == "map")
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    moreToolbarThingText.text = "maps";
                    moreToolbarMapsScrollView.gameObject.SetActive(true);
                }
                else
                {
                    moreThingText.text = "maps";
                    moreMapsScrollView.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Clears both widget sets whatever the mode. Every child of a container loses its
        /// highlight, and its first child's PanelSelection is marked unselected, so each entry
        /// needs a first child carrying PanelSelection. The keys are "environments" and "items",
        /// not the "background"/"item" used by showMoreThingWindow. Any other value, including the
        /// default empty string, does nothing.
        /// </summary>
        public void clearMoreThingWindow(string panelType = "")
        {
            switch (panelType)
            {
                case "environments":
                    foreach (Transform background in moreBackgroundsContainer.transform)
                    {
                        background.GetComponent<RawImage>().enabled = false;
                        background.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform background in moreToolbarBackgroundsContainer.transform)
                    {
                        background.GetComponent<RawImage>().enabled = false;
                        background.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    break;
                case "items":
                    foreach (Transform item in moreItemsContainer.transform)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    foreach (Transform item in moreToolbarItemsContainer.transform)
                    {
                        item.GetComponent<RawImage>().enabled = false;
                        item.GetChild(0).GetComponent<PanelSelection>().isSelected = false;
                    }
                    break;
            }
        }

        void hideAllMoreScrollViews()
        {
            moreBackgroundScrollView.SetActive(false);
            moreItemScrollView.SetActive(false);
            moreMapsScrollView.SetActive(false);

            moreToolbarBackgroundScrollView.SetActive(false);
            moreToolbarItemScrollView.SetActive(false);
            moreToolbarMapsScrollView.SetActive(false);
        }

        /// <summary>
        /// Stores the effect name on the audio panel's PanelSelection and shows the parent's
        /// highlight. Only the window branch also sets isSelected. The toolbar branch leaves it as
        /// it was.
        /// </summary>
        public void updateCustomAudioPanel(string effectNameIn)
        {
            Debug.Log("updateCustomAudioPanel");

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                customAudioPanelTooolbar.transform.parent.GetComponent<RawImage>().enabled = true;
                customAudioPanelTooolbar.GetComponent<PanelSelection>().effectName = effectNameIn;
            }
            else
            {
                customAudioPanel.transform.parent.GetComponent<RawImage>().enabled = true;
                customAudioPanel.GetComponent<PanelSelection>().effectName = effectNameIn;
                customAudioPanel.GetComponent<PanelSelection>().isSelected = true;
            }
        }

        /// <summary>
        /// Puts the chosen texture into the "thing" child and shows the parent highlight. In window
        /// mode the panel is also marked selected.
        /// </summary>
        public void updateMoreBackgroundPanel(Texture textureIn, string effectNameIn)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                moreToolbarBackgroundPanel.Find("thing").GetComponent<RawImage>().texture = textureIn;
                moreToolbarBackgroundPanel.transform.parent.GetComponent<RawImage>().enabled = true;
            }
            else
            {
                moreBackgroundPanel.Find("thing").GetComponent<RawImage>().texture = textureIn;
                moreBackgroundPanel.transform.parent.GetComponent<RawImage>().enabled = true;
                moreBackgroundPanel.GetComponent<PanelSelection>().isSelected = true;
            }
        }

        /// <summary>
        /// Same pattern as the background panel, but neither branch changes
        /// PanelSelection.isSelected.
        /// </summary>
        public void updateMoreItemPanel(Texture textureIn, string effectNameIn)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                moreToolbarItemPanel.Find("thing").GetComponent<RawImage>().texture = textureIn;
                moreToolbarItemPanel.transform.parent.GetComponent<RawImage>().enabled = true;
            }
            else
            {
                moreItemPanel.Find("thing").GetComponent<RawImage>().texture = textureIn;
                moreItemPanel.transform.parent.GetComponent<RawImage>().enabled = true;
            }
        }

        /// <summary>
        /// Same as the background update. The map panel is marked selected only in window mode.
        /// </summary>
        public void updateMoreMapPanel(Texture textureIn, string effectNameIn)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                moreToolbarMapPanel.Find("thing").GetComponent<RawImage>().texture = textureIn;
                moreToolbarMapPanel.transform.parent.GetComponent<RawImage>().enabled = true;
            }
            else
            {
                moreMapPanel.Find("thing").GetComponent<RawImage>().texture = textureIn;
                moreMapPanel.transform.parent.GetComponent<RawImage>().enabled = true;
                moreMapPanel.GetComponent<PanelSelection>().isSelected = true;
            }
        }

        /// <summary>
        /// Adding checks Contains first, so adding "x" twice still leaves ["x"]. Remove deletes the
        /// first match and does nothing when the condition is absent, so removing "x" from ["x"]
        /// leaves [].
        /// </summary>
        public void updateConditionsList(string condition, bool isAdd)
        {
            if (isAdd)
            {
                if (!conditionsSelected.Contains(condition))
                {
                    conditionsSelected.Add(condition);
                }
            }
            else
            {
                conditionsSelected.Remove(condition);
            }
        }

        public void showClearEffectsWindow(bool isShow)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                clearEffectsToolbarWindow.SetActive(isShow);
            }
            else
            {
                clearEffectsWindow.SetActive(isShow);
            }
        }

        /// <summary>
        /// Closes both confirmation windows, then clears only the first active category in
        /// environments, images, conditions order, because of the else-if chain.
        /// </summary>
        public void onTapClearEffects()
        {
            clearEffectsWindow.SetActive(false);
            clearEffectsToolbarWindow.SetActive(false);

            // && binds tighter than ||, so each test reads as (toolbar group active and
            // transparent) or (window group active and not transparent).
            if (environmentsToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || environmentsGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndMapController.instance.showPreventMapWarning(false);
                UIDndMapController.instance.showPreventBackgroundWarning(false);

                // Environment selections are reset to empty strings, so the delayed apply sends
                // empty values. Loaded NPC props are dropped as well, which sends
                // applyEnvironmentToSpecific down its hide-props branch.
                UIDungeonMasterController.instance.clearPanelSelections(UIDungeonMasterController.Categories.environments, false);
                backgroundSelected = "";
                mapSelected = "";
                musicSelected = "";
                shortcutSelected = "";
                weatherSelected = "";
                UIDndNPCController.instance.loadedNPCProps.Clear();

                UIDndPropController.instance.hideAllProps();
                UIDndPropController.instance.resetDMThumbnailProperties();
            }
            else if (imagesToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || imagesGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDungeonMasterController.instance.clearPanelSelections(UIDungeonMasterController.Categories.items, false);
                itemSelected = "";
            }
            else if (conditionsToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || conditionsGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDungeonMasterController.instance.clearPanelSelections(UIDungeonMasterController.Categories.conditions, false);
                conditionsSelected.Clear();
            }

            // Invoke finds onTapApply by its name string, so renaming that method must also update
            // this string. The apply runs 0.25 seconds after the clear has finished.
            Invoke("onTapApply", .25f);
        }

        /// <summary>
        /// The checks are independent ifs, unlike the else-if chain in onTapClearEffects. Each
        /// active group of the current mode sends its own data, either to every player when
        /// userIdSelected is "all" or to that one user otherwise.
        /// </summary>
        public void onTapApply()
        {
            if (userIdSelected == "all")
            {
                if (environmentsToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || environmentsGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    applyEnvironmentsToAll();
                }

                if (imagesToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || imagesGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    applyItemsToAll();
                }

                if (conditionsToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || conditionsGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    applyConditionsToAll();
                }
            }
            else
            {
                if (environmentsToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || environmentsGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    applyEnvironmentToSpecific();
                }

                if (imagesToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || imagesGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    applyItemsToSpecific();
                }

                if (conditionsToolbarGroup.activeSelf && DndConfig.IS_TRANSPARENT_WINDOW || conditionsGroup.activeSelf && !DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    applyConditionsToSpecific();
                }
            }
        }

        public void applyEnvironmentsToAll()
        {
            // The map scale is read from the slider at send time and is included only in the
            // broadcast variant.
            DndNetworkController.instance.sendEnvironmentEffectToAllPlayers(backgroundSelected, mapSelected, UIDndMapController.instance.inAppmapScaleSlider.value, musicSelected, weatherSelected);
        }

        void applyItemsToAll()
        {
            // The broadcast item and condition variants pass an empty string in the user-id slot,
            // where the specific variants pass userIdSelected.
            DndNetworkController.instance.sendEventShowItem("", itemSelected);
        }

        void applyConditionsToAll()
        {
            // ToArray sends a copy of the list, so later edits to conditionsSelected don't change
            // what was sent.
            DndNetworkController.instance.sendEventCondition("", conditionsSelected.ToArray());
        }

        /// <summary>
        /// After sending, it refreshes the NPC props locally, but only when an NPC container in
        /// either set is visible.
        /// </summary>
        void applyEnvironmentToSpecific()
        {
            DndNetworkController.instance.sendEnvironmentEffectToPlayer(userIdSelected, backgroundSelected, mapSelected, musicSelected, weatherSelected);
            
            if(UIDndNPCController.instance.loadedNPCProps != null)
            {
                if (UIDndNPCController.instance.dmNPCContainer.gameObject.activeSelf || UIDndNPCController.instance.dmNPCContainerToolbar.gameObject.activeSelf)
                {
                    // A non-empty list re-applies the loaded props. An empty one, as left by
                    // onTapClearEffects, hides all props and the camera faces object.
                    if (UIDndNPCController.instance.loadedNPCProps.Count > 0)
                    {
                        UIDndNPCController.instance.wearNPCProps();
                    }
                    else
                    {
                        UIDndPropController.instance.hideAllProps();
                        UIDndCameraController.instance.faces.SetActive(false);
                    }
                }
            }
        }

        void applyItemsToSpecific()
        {
            DndNetworkController.instance.sendEventShowItem(userIdSelected, itemSelected);
        }

        void applyConditionsToSpecific()
        {
            // Sends the current condition list to the single selected user, and an empty array
            // after a clear.
            DndNetworkController.instance.sendEventCondition(userIdSelected, conditionsSelected.ToArray());
        }
    }
}
