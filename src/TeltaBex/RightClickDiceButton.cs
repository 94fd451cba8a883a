/*
 * Opens the dice right-click menu for a stat button: a right click asks UIDndDiceController to
 * place the menu at this button's transform, and other buttons are ignored.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeltaBex
{
    public class RightClickDiceButton : MonoBehaviour, IPointerClickHandler
    {
        public bool isD20;
        public bool isAbilityCheck;
        public bool isAttack;
        public bool isRollInit;
        public bool isSave;
        public bool isSkill;

        [Space(10)] 
        [Header("Attack")]
        public TextMeshProUGUI hitText;
        public TextMeshProUGUI attackWeapon;
        
        [Header("Save")]
        public string ability;
        
        [Header("Save")]
        public string saveAbility;
        
        public TextMeshProUGUI savingThrowModifierText;
        
        [Header("Skills")]
        public string skill;
        public TextMeshProUGUI skillModifierText;
        
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // Skill buttons re-read their modifier text from the child path
                // bonusSkillButton/skillModifierText on each click; if either child is missing,
                // Find returns null and the chain throws.
                if (isSkill)
                {
                    skillModifierText = transform.Find("bonusSkillButton")
                        .Find("skillModifierText")
                        .GetComponent<TextMeshProUGUI>();
                }
                UIDndDiceController.instance.positionDiceRightClickMenu(gameObject.transform);
            }
        }
    }
}
