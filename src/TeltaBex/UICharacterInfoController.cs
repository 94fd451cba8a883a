/*
 * Shows a role's description in a TextMeshPro text, using rich-text bold for the role title. The
 * role is chosen by an exact string key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class UICharacterInfoController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the Inspector. Each recognised role writes to it.
        /// </summary>
        public TextMeshProUGUI characterInfoText;

        void Start()
        {
            
        }

        /// <summary>
        /// Compares keys exactly and case-sensitively, so "Seer" matches no branch. An unrecognised
        /// key leaves the current text unchanged.
        /// </summary>
        public void updateCharacterInfo(string character)
        {
            if (character == "bodyguard")
            {
                characterInfoText.text = "<b>BODYGUARD</B>\n\nChoose a different player each night to protect" +
                    "(but not the same player twice in a row). " +
                    "That player cannot be killed that night." +
                    "You may not choose yourself\n\n" +
                    "Team: Village";
            }
            else if (character == "seer")
            {
                characterInfoText.text = "<b>Seer</b>\n\nEach night you can select a player to" +
                    " uncover their role.\n\n" +
                    "Team: Village";
            }
            else if (character == "villager")
            {
                characterInfoText.text = "<b>Villager</b>\n\n" +
                    "Villagers’ sole purpose is to find the Werewolves in their village and " +
                    "lynch them during the day.\n\n" +
                    "Team: Village";
            }
            else if (character == "werewolf")
            {
                characterInfoText.text = "<b>Werewolf</b>\n\n" +
                    "Choose one player to kill every night. " +
                    "Werewolves try to keep their identity a secret during the day.\n\n" +
                    "Team: Werewolves";
            }
        }
    }
}
