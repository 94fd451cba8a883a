/*
 * Keeps the local character's name, race, photo URL and hit points in public fields, and shows one
 * category panel at a time. onTapCategory first hides all four panels and their selection markers,
 * then shows the chosen panel and its marker. Start publishes the static instance that other
 * controllers use to reach facemesh.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TeltaBex
{
    public class UIDndCharacterController : MonoBehaviour
    {
        /// <summary>
        /// Null until Start runs.
        /// </summary>
        public static UIDndCharacterController instance;

        public string characterName = "";
        public string race = "";
        public string profilePhotoUrl = "";

        public int currentHp;
        public int maxHp;

        public GameObject facemesh;
        public RawImage characterToken;
        public Texture dragonbornToken;
        public Texture dwarfToken;
        public Texture elfToken;
        public Texture gnomeToken;
        public Texture halfElfToken;
        public Texture halflingToken;
        public Texture humanToken;
        public Texture orcToken;
        public Texture tieflingToken;

        [Header("Categories")]
        public GameObject inventoryGroup;
        public GameObject skillGroup;
        public GameObject spellGroup;
        public GameObject statGroup;
        public Transform inventoryGroupButton;
        public Transform skillGroupButton;
        public Transform spellGroupButton;
        public Transform statGroupButton;

        public GameObject addCharacterWindow;

        private Color32 _unselectedColor = new Color32(100, 100, 100, 255);

        private void Start()
        {
            instance = this;
        }

        public void showAddCharacterWindow(bool isShow)
        {
            addCharacterWindow.SetActive(isShow);
        }

        private enum UIStates
        {
            inventory,
            skills,
            spells,
            stats,
        } 

        /// <summary>
        /// Expects one of the strings inventory, skills, spells or stats; any other value leaves
        /// every panel and marker hidden, since hideCategories has already run. For example,
        /// "stats" shows statGroup and the select child of statGroupButton.
        /// </summary>
        public void onTapCategory(string categoryIn)
        {
            hideCategories();
            switch (categoryIn)
            {
                case "inventory":
                    inventoryGroup.SetActive(true);
                    // Each category button needs a direct child named select; Transform.Find
                    // returns null otherwise and the call throws.
                    inventoryGroupButton.Find("select").gameObject.SetActive(true);
                    break;
                case "skills":
                    skillGroup.SetActive(true);
                    skillGroupButton.Find("select").gameObject.SetActive(true);
                    break;
                case "spells":
                    spellGroup.SetActive(true);
                    spellGroupButton.Find("select").gameObject.SetActive(true);
                    break;
                case "stats":
                    statGroup.SetActive(true);
                    statGroupButton.Find("select").gameObject.SetActive(true);
                    break;
            }

        }

        /// <summary>
        /// Resets every panel and marker so that at most one is shown after onTapCategory.
        /// </summary>
        private void hideCategories()
        {
            inventoryGroup.SetActive(false);
            skillGroup.SetActive(false);
            spellGroup.SetActive(false);
            statGroup.SetActive(false);

            inventoryGroupButton.Find("select").gameObject.SetActive(false);
            skillGroupButton.Find("select").gameObject.SetActive(false);
            spellGroupButton.Find("select").gameObject.SetActive(false);
            statGroupButton.Find("select").gameObject.SetActive(false);
        }

    }
}
