/*
 * Handles a tap on a player in the voting list: the UI controller runs its text-color reset, this
 * name is tinted grey, and the name and userId are passed to the voting controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex {
    public class PlayerVote : MonoBehaviour {
        public TMPro.TextMeshProUGUI playerNameText;
        public string playerName, userId;

        Color32 _selectedColor = new Color32(100, 100, 100, 255);


        public void onTapPlayerVote() {
            UIWerewolfController.instance.resetPlayersTextColor();

            playerNameText.color = _selectedColor;

            UIWerewolfVotingController.instance.onTapVotePlayer(playerName, userId);
        }
    }
}
