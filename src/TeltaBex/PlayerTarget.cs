/*
 * Handles a tap on a player entry during a night action. The role flags are checked in the order
 * werewolf, seer, bodyguard, and only the first one that is true acts. In each case the entry's
 * name is tinted and its userId goes to the kill target, the role check or the protect target. If
 * no flag is set, the tap does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex {
    public class PlayerTarget : MonoBehaviour {
        public bool mainPlayerIsWerewolf, mainPlayerIsSeer, mainPlayerIsBodyguard;
        public TMPro.TextMeshProUGUI playerNameText;
        public string playerName, userId;

        /// <summary>
        /// Grey tint that marks this entry as the current pick.
        /// </summary>
        Color32 _selectedColor = new Color32(100, 100, 100, 255);


        public void onTapPlayerTargetPrefab() {
            if (mainPlayerIsWerewolf) {
                UIWerewolfController.instance.resetPlayersTextColor();

                playerNameText.color = _selectedColor;

                // Only stores the choice; no event is sent from here.
                UIWerewolfController.instance.werewolfUserIdToKill = userId;
            }
            else if (mainPlayerIsSeer) {
                UIWerewolfController.instance.resetPlayersTextColor();

                playerNameText.color = _selectedColor;

                UIWerewolfController.instance.checkPlayerRole(userId, playerName);
            }
            else if (mainPlayerIsBodyguard) {
                UIWerewolfController.instance.resetPlayersTextColor();

                playerNameText.color = _selectedColor;

                // Stored on the network controller, whose werewolfKillPlayer handler compares this
                // id with the victim's id.
                WerewolfNetworkController.instance.bodyguardUserIdToProtect = userId;
            }
        }
    }
}
