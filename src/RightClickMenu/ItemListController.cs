/*
 * Keeps one shared instance that collects item objects as they register. Each item's drag script
 * calls addItem at the end of the frame after its first enable. The item gets the shared canvas
 * and joins itemsToolbar or items, depending on the transparent-window flag.
 */
using TeltaBex;
using System.Collections.Generic;
using UnityEngine;

namespace RightClickMenu
{
    public class ItemListController : MonoBehaviour
    {
        public static ItemListController Instance { get; private set; }

        public GameObject itemPrefab;
        public GameObject container;

        public List<GameObject> items;
        public List<GameObject> itemsToolbar;

        public GameObject combatContainer;
        public GameObject combatTooplbarContainer;

        public Canvas canvas;

        float counter;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;                
            }
            // Replaces any list set in the inspector, so itemsToolbar starts empty and fills only
            // through addItem.
            itemsToolbar = new List<GameObject>();
        }

        public void addItem(GameObject obj)
        {
            obj.GetComponent<DragAndDropItems>().cameraCanvas = this.canvas;
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                container = combatTooplbarContainer;
                itemsToolbar.Add(obj);
                return;
            }
            container = combatContainer;
            items.Add(obj);
        }

        private void addItemToList(GameObject obj)
        {
              obj.GetComponent<DragAndDropItems>().cameraCanvas = this.canvas;
        }
    }
}
