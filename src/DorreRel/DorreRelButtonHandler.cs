/*
 * Routes UI button clicks to the lobby logic: onButtonClicked finds the GameController object,
 * takes its DorreRelLobby component and calls the join or leave handler picked by the clicked
 * button's name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class DorreRelButtonHandler : MonoBehaviour
    {
        public void onButtonClicked(Button button)
        {
            GameObject controller = GameObject.Find("GameController");
            // Without a GameController object the click is dropped and nothing is logged.
            if (controller != null)
            {
                DorreRelLobby script = controller.GetComponent<DorreRelLobby>();
                if (script == null)
                {
                    Debug.LogError("Missing game controller...");
                    return;
                }

                // Button names other than these two do nothing.
                if (button.name == "JoinButton")
                {
                    script.onJoinButtonClicked();
                }
                else if (button.name == "LeaveButton")
                {
                    script.onLeaveButtonClicked();
                }
            }
        }
    }
}
