/*
 * Runs the day vote on each client: the player taps a name, a panel confirms the choice, and the
 * confirm action sends it through WerewolfNetworkController. The number of votes needed comes from
 * the living player count in UIWerewolfController, found on the same GameObject.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MEC;

namespace TeltaBex
{
    public class UIWerewolfVotingController : MonoBehaviour
    {
        public static UIWerewolfVotingController instance;
        public GameObject votePanel;
        public TextMeshProUGUI votePanelText;
        public TextMeshProUGUI voteToExecuteText;
        public string nameVotedFor;
        private string _userIdVotedFor;

        private UIWerewolfController _uiWerewolfController;
        private WerewolfNetworkController _werewolfNetworkController;

        void Start()
        {
            instance = this;
            _uiWerewolfController = GetComponent<UIWerewolfController>();
            _werewolfNetworkController = GetComponent<WerewolfNetworkController>();
        }

        public void showVotePanel(bool isEnable)
        {
            votePanel.SetActive(isEnable);
        }
        
        public void updateVoteToExecuteText()
        {
            voteToExecuteText.text = "Vote to execute someone\n(Need " + majority().ToString() + " votes)";
        }

        /// <summary>
        /// Votes needed are more than half the alive players: 5 alive needs 3 and 4 alive needs 3,
        /// so a tie does not pass.
        /// </summary>
        private int majority()
        {
            return _uiWerewolfController.playersAlive.Count / 2 + 1;
        }

        /// <summary>
        /// Stores the pick and opens the confirm panel; tapping another player replaces the stored
        /// pick.
        /// </summary>
        public void onTapVotePlayer(string nameIn, string userId)
        {
            votePanel.SetActive(true);
            votePanelText.text = "VOTED FOR:\n" + nameIn;
            nameVotedFor = nameIn;
            _userIdVotedFor = userId;
        }

        /// <summary>
        /// Sends the stored pick as a vote to execute, then clears the pick and hides the panel.
        /// </summary>
        public void sendEventWerewolfKillPlayer()
        {
            _werewolfNetworkController.sendEventVoteToKillPlayer(_userIdVotedFor);
            nameVotedFor = "";
            _userIdVotedFor = "";
            votePanel.SetActive(false);
        }
    }
}
