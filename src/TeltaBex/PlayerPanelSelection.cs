/*
 * Represents one player entry in the dungeon master's player list and toggles it as the selected
 * target. setInfo stores the id and name and labels the dungeon master's entry. Selecting writes
 * userId into the player panel controller, turns the background white and shows the DM character
 * list only for the DM entry. Unselecting clears the id, greys the background and hides that list.
 * Either way, selectSpecificPlayer asks the controller to turn glows off before relighting this
 * entry if it is selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class PlayerPanelSelection : MonoBehaviour
    {
        public bool isDungeonMaster;

        public string userId;
        public string playerName;

        public TextMeshProUGUI playerNameText;

        public GameObject glow;

        /// <summary>
        /// Opaque mid grey for unselected entries; selected ones use Color.white.
        /// </summary>
        private Color32 _unSelectedColor = new Color32(100, 100, 100, 255);
        private bool _isSelected;

        public void setInfo(string userIdIn, string nameIn)
        {
            playerName = nameIn;
            userId = userIdIn;

            if (isDungeonMaster)
            {
                // E.g. a name Host becomes Host (DM).
                playerNameText.text = playerName + " (DM)";
            }
            else
            {
                playerNameText.text = playerName;
            }
        }

        public void onMouseHover()
        {
            UIDndTooltipController.instance.onMouseHover(playerName);
        }

        public void onMouseExit()
        {
            UIDndTooltipController.instance.OnMouseExit();
        }

        /// <summary>
        /// Resets the flag and colour without touching userIdSelected or the glow.
        /// </summary>
        public void unSelectPanel()
        {
            _isSelected = false;
            unselectColor();
        }

        void unselectColor()
        {
            GetComponent<RawImage>().color = _unSelectedColor;
        }

        public void onTapPlayerPanel()
        {
            if (_isSelected)
            {
                UIDndPlayerPanelController.instance.userIdSelected = "";
                GetComponent<RawImage>().color = _unSelectedColor;

                UIDungeonMasterController.instance.showDmCharacterScrollView(false);

                _isSelected = false;
                // Runs after _isSelected is updated, since it reads the flag to decide the glow.
                selectSpecificPlayer();
            }
            else
            {
                if(isDungeonMaster)
                {
                    UIDungeonMasterController.instance.showDmCharacterScrollView(true);
                }
                else
                {
                    UIDungeonMasterController.instance.showDmCharacterScrollView(false);
                }

                UIDndPlayerPanelController.instance.userIdSelected = userId;

                UIDungeonMasterController.instance.tappingPlayerPanel();

                GetComponent<RawImage>().color = Color.white;
                _isSelected = true;
                selectSpecificPlayer();
            }
        }

        /// <summary> Select spacific player's panel. </summary>
        void selectSpecificPlayer()
        {
            UIDungeonMasterController.instance.turnOffPlayerPanelsGlow();

            // The all entry never glows, whether selected or not.
            if (userId == "all")
            {
                glow.SetActive(false);
                return;
            }

            if (_isSelected)
            {
                glow.SetActive(true);
            }
            else
            {
                glow.SetActive(false);
            }
        }
    }
}
