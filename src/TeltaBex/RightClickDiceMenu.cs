/*
 * Dice menu shown on right click. Each of the three tap handlers clears the current dice,
 * optionally sets the controller's advantage or disadvantage flag, then rolls the kind named in
 * rollDiceType with the stored ability, weapon modifier or skill, and hides the menu. Update hides
 * it when the left button is held outside its rectangle.
 */
using UnityEngine;

namespace TeltaBex
{
    public class RightClickDiceMenu : MonoBehaviour
    {    
        public Camera uiCamera;

        public GameObject currentObject;

        public string rollDiceType;
        
        public string ability;
        
        public int attackModifier;
        public string attackWeapon;

        public string saveAbility;
        public string saveModifier;
        
        public string skill;
        public string skillModifier;

        public void onTapRoll()
        {
            UIDndDiceController.instance.deleteDices();
            rollSpecialDice();
        }
        
        /// <summary>
        /// The flag is set before rollSpecialDice, so it is already in place when the roll starts.
        /// </summary>
        public void onTapAdvantage()
        {
            UIDndDiceController.instance.deleteDices();
            UIDndDiceController.instance.isAdvantage = true;
            rollSpecialDice();
        }

        public void onTapDisadvantage()
        {
            UIDndDiceController.instance.deleteDices();
            UIDndDiceController.instance.isDisadvantage = true;
            rollSpecialDice();
        }

        private void rollSpecialDice()
        {
            // Matches rollDiceType exactly; an unknown value rolls nothing, but the menu still
            // hides.
            switch (rollDiceType)
            {
                case "d20":
                    UIDndDiceController.instance.rollD20();
                    break;
                case "abilityCheck":
                    UIDndDiceController.instance.rollForAbilityCheck(ability);
                    break;
                case "attack":
                    UIDndDiceController.instance.rollAttackDice(attackModifier, attackWeapon);
                    break;
                case "init":
                    UIDndDiceController.instance.rollInitDice();
                    break;
                case "save":
                    UIDndDiceController.instance.rollForSavingThrow(saveAbility);
                    break;
                case "skill":
                    UIDndDiceController.instance.rollSkillDice(skill);
                    break;
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The check runs on every frame the left button is held, so a press outside the menu
        /// closes it.
        /// </summary>
        private void Update()
        {
            // In transparent-window mode the point is tested through uiCamera; the other branch
            // passes no camera, which RectTransformUtility treats as a screen-space overlay
            // canvas.
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (Input.GetMouseButton(0) && gameObject.activeSelf)
                {
                    if (!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(),
                        Input.mousePosition, uiCamera))
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                if (Input.GetMouseButton(0) && gameObject.activeSelf)
                {
                    if (!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(),
                        Input.mousePosition))
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
            
        }
    }
}
