/*
 * Shows tool tips once per device by keeping a flag per tip in PlayerPrefs: a key reading 0 means
 * not yet seen and is set to 1 on first use. showToolTips handles only the instructions tip,
 * marking it seen and activating it at the end of the frame on first use.
 * getGameToolTipsShownBefore answers and marks the game tips.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class UIToolTipsController : MonoBehaviour
    {
        public static UIToolTipsController instance;
        public GameObject instructionsToolTip;
        /// <summary>
        /// True when the tip being shown was already seen, which stops showGameObject from
        /// activating it.
        /// </summary>
        private bool _isToolTipShown;

        #region Unity Functions

        private void Start()
        {
            instance = this;
        }
        #endregion
        
        #region App Logic
        public void showToolTips(toolTip state)
        {
            _isToolTipShown = false;
            // Other enum values do nothing here; they are handled by getGameToolTipsShownBefore.
            if (state == toolTip.instructions)
            {
                showingToolTips("instructionsToolTip");
                StartCoroutine(showGameObject(instructionsToolTip));
            }
        }

        /// <summary>
        /// Returns false on the first query of a tip and marks it seen, so every later query
        /// returns true. Each key is the enum name plus ToolTip. instructions falls through the
        /// switch and always returns false without touching PlayerPrefs.
        /// </summary>
        public bool getGameToolTipsShownBefore(toolTip state)
        {
            bool isShown = false;
            switch (state)
            {
                case toolTip.badJokesJokeTeller:
                    // GetInt returns 0 for a missing key, so a tip never stored counts as unseen.
                    if (PlayerPrefs.GetInt("badJokesJokeTellerToolTip") == 0)
                    {
                        isShown = false;
                        PlayerPrefs.SetInt("badJokesJokeTellerToolTip", 1);
                    }
                    else
                    {
                        isShown = true;
                    }
                    break;
                case toolTip.nosePaintDrawer:
                    if (PlayerPrefs.GetInt("nosePaintDrawerToolTip") == 0)
                    {
                        isShown = false;
                        PlayerPrefs.SetInt("nosePaintDrawerToolTip", 1);
                    }
                    else
                    {
                        isShown = true;
                    }
                    break;
                case toolTip.whatAmIButtons:
                    if (PlayerPrefs.GetInt("whatAmIButtonsToolTip") == 0)
                    {
                        isShown = false;
                        PlayerPrefs.SetInt("whatAmIButtonsToolTip", 1);
                    }
                    else
                    {
                        isShown = true;
                    }
                    break;
                case toolTip.whatAmIClueGiver:
                    if (PlayerPrefs.GetInt("whatAmIClueGiverToolTip") == 0)
                    {
                        isShown = false;
                        PlayerPrefs.SetInt("whatAmIClueGiverToolTip", 1);
                    }
                    else
                    {
                        isShown = true;
                    }
                    break;
                case toolTip.whisperChallengeScoreboard:
                    if (PlayerPrefs.GetInt("whisperChallengeScoreboardToolTip") == 0)
                    {
                        isShown = false;
                        PlayerPrefs.SetInt("whisperChallengeScoreboardToolTip", 1);
                    }
                    else
                    {
                        isShown = true;
                    }
                    break;
            }
            return isShown;
        }

        private IEnumerator showGameObject(GameObject toolTipGameObject)
        {
            // The flag is read after the wait, so another showToolTips call later in the same
            // frame decides the result.
            yield return new WaitForEndOfFrame();
            if (!_isToolTipShown) toolTipGameObject.SetActive(true);
        }

        private void showingToolTips(string toolTipName)
        {
            // Marks the tip seen on first use and records in _isToolTipShown whether it had been
            // seen before.
            if (PlayerPrefs.GetInt(toolTipName) == 0)
            {
                PlayerPrefs.SetInt(toolTipName, 1);
                _isToolTipShown = false;
            }
            else
            {
                _isToolTipShown = true;
            }
        }

        public void hideToolTips()
        {
            // Hides only the instructions tip; the stored flag is left as is.
            instructionsToolTip.SetActive(false);
        }

        public enum toolTip
        {
            instructions,
            badJokesJokeTeller,
            nosePaintDrawer,
            whatAmIButtons,
            whatAmIClueGiver,
            whisperChallengeScoreboard,
        }
        #endregion
    }
}
