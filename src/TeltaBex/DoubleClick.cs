/*
 * Reacts only to a double click: an ability field asks the dice controller to roll a check for its
 * ability, otherwise a combat field asks its parent's CombatPlayer to show its description. The
 * ability flag wins if both are set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeltaBex
{
    public class DoubleClick : MonoBehaviour, IPointerClickHandler
    {
        public bool isAbilityField;
        public string ability;

        public bool isCombatField;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // clickCount counts quick successive clicks, so only exactly the second click
            // triggers; a third in the same run does nothing.
            if (eventData.clickCount == 2)
            {
                if (isAbilityField)
                {
                    UIDndDiceController.instance.onTapRollForAbilityCheck(ability);
                }
                else if (isCombatField)
                {
                    transform.parent.GetComponent<CombatPlayer>().showCombatDescription();
                }
            }
        }

        void deselectInputField()
        {
            base.GetComponent<TMP_InputField>().OnDeselect(new BaseEventData(EventSystem.current));
        }
    }
}
