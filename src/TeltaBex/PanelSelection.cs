/*
 * Makes one tile of the dungeon master's effect panels selectable, with inspector flags setting
 * what a tap does. Tapping an unselected tile either opens a browse window for more entries and
 * stops, or applies each set effect flag and then marks the tile selected. Applying an effect
 * writes effectName into the player panel controller's selection fields and notifies the other
 * controllers. Tapping a selected tile clears that selection field, hides the highlight on the
 * parent RawImage, lifts the related map or background warning and unselects the matching more
 * panel. Hovering shows effectName as a tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class PanelSelection : MonoBehaviour
    {
        /// <summary>
        /// Key written into the controller's selection fields, passed to the conditions list and
        /// shortcut controller, and shown as the tooltip.
        /// </summary>
        public string effectName;
        public Texture blackOverlay;
        public string mediaId;

        /// <summary>
        /// These flags are not exclusive: onTapPanel tests each with its own if. resetEffect takes
        /// only the first set one of background, condition, item, music, shortcut and weather, plus
        /// map.
        /// </summary>
        public bool isBackground;
        public bool isCondition;
        public bool isItem;
        public bool isMap;
        public bool is3DMap;
        public bool isMusic;
        public bool isShortcut;
        public bool isWeather;

        /// <summary>
        /// isSelectMore tiles open a window instead of being selected; isMore tiles sit inside
        /// those windows, and their texture is copied back to the toolbar tile.
        /// </summary>
        public bool isSelectMoreAudio;
        public bool isMoreAudio;

        [Space(5)]
        public bool isSelectMoreBackground;
        public bool isMoreBackground;

        [Space(5)]
        public bool isSelectMoreItem;
        public bool isMoreItem;

        [Space(5)]
        public bool isSelectMoreMap;
        public bool isMoreMap;

        [Space(5)]
        public bool isSelectMoreCondition;

        [Space(5)]
        public bool isCustomAudio;
        public bool isCustomBackground;
        public bool isCustomItem;
        public bool isCustomMap;

        public bool isDmCharacter;

        public bool isSelected;

        public void onMouseHover()
        {
            UIDndTooltipController.instance.onMouseHover(effectName);
        }

        public void onMouseExit()
        {
            UIDndTooltipController.instance.OnMouseExit();
        }

        public void unSelectPanel()
        {
            isSelected = false;
            unselectColor();
        }

        void unselectColor()
        {
            // Both branches disable the parent's highlight, so the shortcut flag makes no
            // difference here.
            if (!isShortcut)
            {
                transform.parent.GetComponent<RawImage>().enabled = false;
            }
            else
            {
                transform.parent.GetComponent<RawImage>().enabled = false;
            }

            // Hides the warning that the matching tap showed: maps show the background warning,
            // and backgrounds show the map warning.
            if (is3DMap || isMap)
            {
                UIDndMapController.instance.showPreventBackgroundWarning(false);
            }
            else if (isBackground)
            {
                UIDndMapController.instance.showPreventMapWarning(false);
            }
        }

        /// <summary> Unselect texture from controllers. </summary>
        void unselectTexture()
        {
            // The window mode picks which more panel to unselect: transparent windows use the
            // toolbar variants, and more audio is handled only when the window is not transparent.
            if (isMoreBackground && DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndPlayerPanelController.instance.unselectMorePanel(UIDndPlayerPanelController.instance.moreToolbarBackgroundPanel.gameObject);
            }
            else if (isMoreBackground && !DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndPlayerPanelController.instance.unselectMorePanel(UIDndPlayerPanelController.instance.moreBackgroundPanel.gameObject);
            }
            else if (isMoreItem && DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndPlayerPanelController.instance.unselectMorePanel(UIDndPlayerPanelController.instance.moreToolbarItemPanel.gameObject);
            }
            else if (isMoreItem && !DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndPlayerPanelController.instance.unselectMorePanel(UIDndPlayerPanelController.instance.moreItemPanel.gameObject);
            }
            else if (isMoreMap && DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndPlayerPanelController.instance.unselectMorePanel(UIDndPlayerPanelController.instance.moreToolbarMapPanel.gameObject);
            }
            else if (isMoreMap && !DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndPlayerPanelController.instance.unselectMorePanel(UIDndPlayerPanelController.instance.moreMapPanel.gameObject);
            }
            else if (isMoreAudio && !DndConfig.IS_TRANSPARENT_WINDOW)
            {
                UIDndPlayerPanelController.instance.unselectMorePanel(UIDndPlayerPanelController.instance.customAudioPanel.gameObject);
            }
        }

        /// <summary> Event triggers when taps on the custom panel. </summary>
        public void onTapCustomPanel()
        {
            // The first custom flag set wins; background, item and map open the custom window with
            // their type name.
            if (isCustomAudio)
            {
            }
            else if (isCustomBackground)
            {
                UIDungeonMasterController.instance.showCustomWindow("background");
            }
            else if (isCustomItem)
            {
                UIDungeonMasterController.instance.showCustomWindow("item");
            }
            else if (isCustomMap)
            {
                UIDungeonMasterController.instance.showCustomWindow("map");
            }
        }

        public void onTapPanel()
        {
            //! If the panel is selected AND now the player taps on the panel, which will unselect the panel, so reset the effect,
            //! otherwise the effect still on even the panel is unselected.
            if (isSelected)
            {
                // Clears the controller field first, then the highlight and warnings, then the
                // more panel; isSelected is reset last.
                resetEffect();
                unselectColor();
                unselectTexture();

                isSelected = false;
            }
            else
            {
                // Each select-more check returns early, so such tiles never apply an effect or
                // become selected. The order audio, background, condition, item, map decides which
                // wins if several are set.
                if (isSelectMoreAudio)
                {
                    UploadManager.instance.setMediaType("music");
                    UploadManager.instance.showSelectCustomAudioWindow(true);
                    return;
                }

                //! More background panel.
                if (isSelectMoreBackground)
                {
                    // The background and map browse windows also ask their controllers to load
                    // custom entries.
                    UIDndPlayerPanelController.instance.showMoreThingWindow(true, "background");
                    UIDndBackgroundController.instance.getCustomBackground();
                    return;
                }

                if (isSelectMoreCondition)
                {
                    UIDndPlayerPanelController.instance.showMoreThingWindow(true, "condition");
                    return;
                }

                //! More item panel.
                if (isSelectMoreItem)
                {
                    UIDndPlayerPanelController.instance.showMoreThingWindow(true, "item");
                    return;
                }

                //! More map panel.
                if (isSelectMoreMap)
                {
                    UIDndPlayerPanelController.instance.showMoreThingWindow(true, "map");
                    UIDndMapController.instance.getCustomMap();
                    return;
                }

                // The effect checks below are independent, so a tile with several effect flags
                // applies each in this order and ends selected.
                if (isBackground)
                {
                    UIDungeonMasterController.instance.tappingBackgroundPanel();

                    // effectName is stored before the containers are refreshed, so the refresh
                    // runs after the new selection is in place.
                    UIDndPlayerPanelController.instance.backgroundSelected = effectName;
                    UIDungeonMasterController.instance.selectPanelsInBackgroundContainers();

                    //! Update more panel's texture.
                    if (isMoreBackground)
                    {
                        // Requires a direct child named thing with a RawImage; transform.Find
                        // returns null otherwise and this line throws. Its texture replaces the
                        // more tile in the toolbar, and the browse window closes.
                        Texture moreBackgroundTexture = transform.Find("thing").GetComponent<RawImage>().texture;

                        UIDndPlayerPanelController.instance.updateMoreBackgroundPanel(moreBackgroundTexture, effectName);
                        UIDndPlayerPanelController.instance.showMoreThingWindow(false, "");
                    }

                    UIDndMapController.instance.showPreventMapWarning(true);
                }

                if (isCondition)
                {
                    UIDndPlayerPanelController.instance.updateConditionsList(effectName, true);
                    // Conditions skip the tapping notification and light the parent highlight
                    // directly; unselecting removes effectName from the list again.
                    transform.parent.GetComponent<RawImage>().enabled = true;
                }

                if (isItem)
                {
                    UIDungeonMasterController.instance.tappingItemPanel();

                    UIDndPlayerPanelController.instance.itemSelected = effectName;
                    transform.parent.GetComponent<RawImage>().enabled = true;

                    //! Update more panel's texture.
                    if (isMoreItem)
                    {
                        Texture moreItemTexture = transform.Find("thing").GetComponent<RawImage>().texture;

                        UIDndPlayerPanelController.instance.updateMoreItemPanel(moreItemTexture, effectName);
                        UIDndPlayerPanelController.instance.showMoreThingWindow(false, "");
                    }
                }

                if (isMap)
                {
                    UIDungeonMasterController.instance.tappingMapPanel();

                    UIDndPlayerPanelController.instance.mapSelected = effectName;
                    UIDungeonMasterController.instance.selectPanelsInMapContainers();

                    // 3D maps show the warning about backgrounds; flat maps hide it and clear any
                    // 3D background.
                    if (is3DMap)
                    {
                        UIDndMapController.instance.showPreventBackgroundWarning(true);
                    }
                    else
                    {
                        UIDndMapController.instance.showPreventBackgroundWarning(false);
                        unselect3DMap();
                    }

                    //! Update more panel's texture.
                    if (isMoreMap)
                    {
                        Texture moreMapTexture = transform.Find("thing").GetComponent<RawImage>().texture;

                        UIDndPlayerPanelController.instance.updateMoreMapPanel(moreMapTexture, effectName);
                        UIDndPlayerPanelController.instance.showMoreThingWindow(false, "");
                    }

                    UIDndMapController.instance.showPreventBackgroundWarning(true);
                }

                if (isMusic)
                {
                    UIDungeonMasterController.instance.tappingMusicPanel();

                    UIDndPlayerPanelController.instance.musicSelected = effectName;
                    UIDungeonMasterController.instance.selectPanelsInMusicContainers();
                }

                if (isShortcut)
                {
                    UIDungeonMasterController.instance.tappingShortcutPanel();

                    UIDndPlayerPanelController.instance.shortcutSelected = effectName;
                    // A shortcut is applied at once through the shortcuts controller rather than
                    // by refreshing containers.
                    UIDndShortcutsController.instance.onTapApplyShortcut(effectName);

                }

                if (isWeather)
                {
                    UIDungeonMasterController.instance.tappingWeatherPanel();

                    UIDndPlayerPanelController.instance.weatherSelected = effectName;
                    UIDungeonMasterController.instance.selectPanelsInWeatherContainers();
                }

                // Reached after any combination of effect flags, including none, so a tile with no
                // flags set still toggles isSelected.
                isSelected = true;
            }
        }

        /// <summary>
        /// Clears backgroundSelected when it names a 3D background. The name needs at least two
        /// characters for Substring(0, 2), and the prefix test ignores case, so 3D_Cave becomes
        /// 3d_cave and matches.
        /// </summary>
        void unselect3DMap()
        {
            if (UIDndPlayerPanelController.instance.backgroundSelected.Length == 0)
            {
                return;
            }

            if (UIDndPlayerPanelController.instance.backgroundSelected.ToLower().Substring(0, 2) == "3d")
            {
                UIDndPlayerPanelController.instance.backgroundSelected = "";
            }
        }

        /// <summary> Reset the effect of the the panel (that's going to unselect) from controller. </summary>
        void resetEffect()
        {
            // Only the first set flag among background to weather is cleared, but map is checked
            // separately, so a map tile always clears mapSelected.
            if (isBackground)
            {
                UIDndPlayerPanelController.instance.backgroundSelected = "";
            }
            else if (isCondition)
            {
                // false removes effectName from the conditions list that the tap added it to.
                UIDndPlayerPanelController.instance.updateConditionsList(effectName, false);
            }
            else if (isItem)
            {
                UIDndPlayerPanelController.instance.itemSelected = "";
            }
            else if (isMusic)
            {
                UIDndPlayerPanelController.instance.musicSelected = "";
            }
            else if (isShortcut)
            {
                UIDndPlayerPanelController.instance.shortcutSelected = "";
            }
            else if (isWeather)
            {
                UIDndPlayerPanelController.instance.weatherSelected = "";
            }

            if (isMap)
            {
                UIDndPlayerPanelController.instance.mapSelected = "";
            }
        }
    }
}
