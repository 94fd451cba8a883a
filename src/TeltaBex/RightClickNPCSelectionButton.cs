/*
 * Acts as one NPC entry. A right click positions the NPC context menu at it and records it on the
 * NPC controller, while onClickNPCSelectionButton deselects the other thumbnails and toggles this
 * one's selection child. Showing the selection loads a copy of dmProps as the controller's
 * loadedNPCProps; hiding it clears that list.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeltaBex
{
    public class RightClickNPCSelectionButton : MonoBehaviour, IPointerClickHandler
    {
        public TextMeshProUGUI npcSelectionNPCTitle;

        public List<UIDndNPCController.NPCProps> dmProps = new List<UIDndNPCController.NPCProps>();

        public string npcIndexName = "";

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                UIDndNPCController.instance.positionNPCRightClickMenu(transform.gameObject.transform);
                UIDndNPCController.instance.rightClickNPCSelectionButton = this;
            }
        }

        public void onClickNPCSelectionButton()
        {
            foreach (var prop in dmProps)
            {
                Debug.Log("prop: " + prop.PropName);
            }

            UIDndNPCController.instance.deselectNPCThumbnails(transform);

            // Requires a direct child named selection; Find returns null otherwise.
            GameObject selection = transform.Find("selection").gameObject;
            if (selection.activeSelf)
            {
                selection.SetActive(false);
                UIDndNPCController.instance.loadedNPCProps.Clear();
            }
            else
            {
                selection.SetActive(true);
                addProps();
            }
        }

        void addProps()
        {
            // A fresh list, so the Clear on hide empties the controller's copy and leaves dmProps
            // intact.
            List<UIDndNPCController.NPCProps> tempProps = new List<UIDndNPCController.NPCProps>();
            foreach (var prop in dmProps)
            {
                tempProps.Add(prop);
            }
            UIDndNPCController.instance.loadedNPCProps = tempProps;
        }
    }
}
