/*
 * Backs one row of the combat panel. setInfo fills the name, HP and AC fields, and taps and edits
 * are forwarded to UIDndCombatController.instance with this row's text, sibling position or
 * panelIndex. Initiative changes reach the controller only while canEditInit is true. The
 * condition-button toggle stores its state in _isHighlight, which highLightCircle later copies
 * onto a circle image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeltaBex {
    public class CombatPlayer : MonoBehaviour {
        public TMP_Dropdown combatFXDropdown;
        public TMP_InputField combatNameInputField, initiativeInputField, hpInputField, acText;
        public GameObject canMoveObj;
        public int initiative;
        public GameObject conditionsWindow;
        public string userId;
        public int panelIndex;

        //ui infomation
        public Texture2D hoverMouseTexture;
        public CursorMode cursorMode;
        public Vector2 hotSpot = Vector2.zero;
        public string combatDescription;

        //others
        private bool _isHighlight;
        public bool canEditInit = true;


        public void setInfo(string userIdIn, string name, int playerHP, int playerAC, int panelIndexIn){
            userId = userIdIn;
            combatNameInputField.text = name;
            hpInputField.text = playerHP.ToString();
            // The custom format signs non-negative values too: 3 shows "+3" and -2 shows "-2",
            // while 0 uses the first section and shows "+0".
            acText.text = playerAC.ToString("+0;-#");
            panelIndex = panelIndexIn;
        }

        public void onInitValueChange(int i){
            // An empty field keeps the stored initiative, and so does any edit while canEditInit
            // is false; the controller is told only after the text has been parsed with int.Parse.
            if(initiativeInputField.text.Length < 1) return;
            if(!canEditInit) return;
            initiative = int.Parse(initiativeInputField.text);
            UIDndCombatController.instance.onEditInit();
        }

        public void enableCanMove(bool canMove){
            canMoveObj.SetActive(canMove);
        }


        //combat FX
        private string combatSelected(){
            List<TMP_Dropdown.OptionData> menuOptions = combatFXDropdown.GetComponent<TMP_Dropdown>().options;
            int combatIndex = combatFXDropdown.GetComponent<TMP_Dropdown>().value;
            // Turns the selected option's label into a compact key, for example "Magic Missile"
            // into "magicMissile".
            return camelCaseAndRemoveSpaces(menuOptions[combatIndex].text);
        }

        //combat NPC Duplicate
        public void onTapDuplicateCombatNPC(){
            // Sends the raw field text rather than parsed numbers, plus this row's position among
            // its siblings.
            UIDndCombatController.instance.onDuplicateCombatNPC(combatNameInputField.text, initiativeInputField.text, hpInputField.text, transform.GetSiblingIndex());
        }

        //condition window
        public void showConditionsWindow(bool isShow){
            conditionsWindow.SetActive(isShow);
        }

        public void enableConditionButton(GameObject referenceButton){
            // Flips the button's active state and records the new state in _isHighlight;
            // highLightCircle reads that flag, so it shows the state left by the latest toggle.
            if(referenceButton.activeSelf){
                _isHighlight = false;
                referenceButton.SetActive(false);
            }else{
                _isHighlight = true;
                referenceButton.SetActive(true);
            }
        }

        public void highLightCircle(Transform circle){
            if(_isHighlight){
                circle.GetComponent<RawImage>().enabled = true;
            }else{
                circle.GetComponent<RawImage>().enabled = false;
            }
        }

        //show description
        public void onMouseHoverShowClick(){
            Cursor.SetCursor(hoverMouseTexture, hotSpot, cursorMode);
        }

        public void OnMouseExit(){
            // A null texture restores the default cursor.
            Cursor.SetCursor(null, Vector2.zero, cursorMode);
        }
        
        public void showCombatDescription(){
            // panelIndex comes from setInfo and tells the controller which panel asked.
            UIDndCombatController.instance.showCombatDescription(combatDescription, panelIndex);
        }

        //Utility functions
        private string camelCaseAndRemoveSpaces(string s){
            // Drops spaces, uppercases a character that follows a space and lowercases the rest,
            // including the first character. Tracing "Magic Missile": 'M' becomes 'm', "agic"
            // stays lowercase, the space is skipped, and the next 'M' follows a space and stays
            // 'M', giving "magicMissile".
            string result = "";
            for (int i = 0; i < s.Length; i++) {
                string letter = "";
                if(i == 0) letter = string.Concat(s[0]).ToLower();
                else if (s[i] == ' ') {
                    continue;   
                }
                else if (s[i-1] == ' ') {
                    letter = string.Concat(s[i]).ToUpper();
                }else {
                    letter = string.Concat(s[i]).ToLower();
                }
                result += letter;
            }

            return result;
        }

        
    }
}
