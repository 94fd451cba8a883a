/*
 * Drives a camera setup walkthrough. Tapping the setup prompt's button swaps it for an app
 * chooser, and choosing an app shows that app's instruction panel. A PlayerPrefs flag makes the
 * automatic check open the canvas once, and closing resets all panels to the opening prompt.
 */
using UnityEngine;
using TeltaBex;

namespace TeltaBex
{
    public class UIDndSetUpCameraController : MonoBehaviour
    {
        public static UIDndSetUpCameraController instance;
        public GameObject setUpCameraCanvas;
        public GameObject setUpCameraInstructionFrame;
        public GameObject selectCameraInstructionFrame;
        public GameObject googleMeetInstructions;
        public GameObject skypeInstructions;
        public GameObject zoomInstructions;

        void Start()
        {
            // Assigned in Start, so instance stays null for code running before this object's
            // first frame.
            instance = this;
        }

        public void onTapSetUpCameraButton()
        {
            setUpCameraInstructionFrame.SetActive(false);
            selectCameraInstructionFrame.SetActive(true);
        }

        public void onTapApp(string app)
        {
            selectCameraInstructionFrame.SetActive(false);
            // An app string matching none of the three cases leaves all panels hidden, since the
            // chooser is already off.
            switch (app)
            {
                case "googleMeet":
                    googleMeetInstructions.SetActive(true);
                    break;
                case "skype":
                    skypeInstructions.SetActive(true);
                    break;
                case "zoom":
                    zoomInstructions.SetActive(true);
                    break;
            }

        }

        public void checkIfSetUpInstructionsShown()
        {
            // GetInt returns 0 for a key never set, so a first run opens the canvas.
            if (PlayerPrefs.GetInt("ShowCameraSetUp") == 0)
            {
                showCameraSetUpInstructions();
            }
        }

        public void showCameraSetUpInstructions()
        {
            setUpCameraCanvas.SetActive(true);
            PlayerPrefs.SetInt("ShowCameraSetUp", 1);
        }

        public void closeSetUpCameraInstructions()
        {
            googleMeetInstructions.SetActive(false);
            skypeInstructions.SetActive(false);
            zoomInstructions.SetActive(false);
            setUpCameraCanvas.SetActive(false);
            selectCameraInstructionFrame.SetActive(false);
            setUpCameraInstructionFrame.SetActive(true);
        }
    }
}
