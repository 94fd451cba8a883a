/*
 * Keeps the spells chosen for the list, plus the learned spells split into cantrips and leveled
 * spells. It writes "learned/limit" counts into two pairs of labels. Every add or remove of a
 * learned spell calls updateSpellText, so the labels follow the lists. Row views reach spellsAdded
 * through the static instance to choose between showing the learn button and the remove button.
 */
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.Models;
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.ViewsHolders;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Com.TheFallenGames.OSA.Demos.ExpandToVariableSize
{
    public class OptimizedScrollViewSpellsList : MonoBehaviour
    {

        /// <summary>
        /// Entries are compared with the first line of a row's properties text. addSpellToList
        /// keeps each name in here at most once.
        /// </summary>
        public List<string> spellsAdded = new List<string>();
        [SerializeField] private List<string> cantripsLearned = new List<string>();
        [SerializeField] private List<string> spellsLearned = new List<string>();

        public TextMeshProUGUI cantripsKnownText;
        public TextMeshProUGUI spellsKnownText;
        public TextMeshProUGUI cantripsKnownTextToolbar;
        public TextMeshProUGUI spellsKnownTextToolbar;

        /// <summary>
        /// These limits are the denominators in the labels. A value of zero or less hides the
        /// matching pair of labels in showLearnedSpellsText.
        /// </summary>
        public int cantripsKnownAmount;
        public int spellsKnownAmount;

        public static OptimizedScrollViewSpellsList instance;

        /// <summary>
        /// The static stays null until this runs, so row views that read it earlier will fail. If
        /// several instances exist, the last one to start wins.
        /// </summary>
        void Start()
        {
            instance = this;
        }
        /// <summary>
        /// Each pair of labels is toggled on its own. For example, cantripsKnownAmount 0 with
        /// spellsKnownAmount 4 hides both cantrip labels and shows both spell labels. The texts are
        /// then refreshed.
        /// </summary>
        public void showLearnedSpellsText()
        {
            if (cantripsKnownAmount > 0)
            {
                cantripsKnownText.gameObject.SetActive(true);
                cantripsKnownTextToolbar.gameObject.SetActive(true);
            }
            else
            {
                cantripsKnownText.gameObject.SetActive(false);
                cantripsKnownTextToolbar.gameObject.SetActive(false);
            }

            if (spellsKnownAmount > 0)
            {
                spellsKnownText.gameObject.SetActive(true);
                spellsKnownTextToolbar.gameObject.SetActive(true);
            }
            else
            {
                spellsKnownText.gameObject.SetActive(false);
                spellsKnownTextToolbar.gameObject.SetActive(false);
            }


            updateSpellText();
        }
        /// <summary>
        /// A true isAdd appends the name only if it is absent; a false one removes it only if
        /// present. Because duplicates are never added, a single Remove clears the name completely.
        /// </summary>
        public void addSpellToList(bool isAdd, string spellNameIndex)
        {
            if (isAdd)
            {
                bool spellNotAlreadyAdded = !spellsAdded.Contains(spellNameIndex);
                if (spellNotAlreadyAdded)
                {
                    spellsAdded.Add(spellNameIndex);
                }
            }
            else
            {
                bool spellNotAlreadyRemoved = spellsAdded.Contains(spellNameIndex);
                if (spellNotAlreadyRemoved)
                {
                    spellsAdded.Remove(spellNameIndex);
                }
            }
        }
        /// <summary>
        /// A level above zero goes to spellsLearned, and zero or below counts as a cantrip. For
        /// example, level 3 goes to spells and level 0 goes to cantrips. A name already in its list
        /// is not added again.
        /// </summary>
        public void addLearnedSpell(int spellLevel, string spellNameIndex)
        {
            if (spellLevel > 0)
            {
                if (!spellsLearned.Contains(spellNameIndex))
                {
                    spellsLearned.Add(spellNameIndex);
                }
            }
            else
            {
                if (!cantripsLearned.Contains(spellNameIndex))
                {
                    cantripsLearned.Add(spellNameIndex);
                }
            }
            updateSpellText();
        }
        /// <summary>
        /// The caller passes no level, so the name is searched for and removed in both lists.
        /// </summary>
        public void removeLearnedSpell(string spellNameIndex)
        {
            if (cantripsLearned.Contains(spellNameIndex))
            {
                cantripsLearned.Remove(spellNameIndex);
            }
            if (spellsLearned.Contains(spellNameIndex))
            {
                spellsLearned.Remove(spellNameIndex);
            }
            updateSpellText();
        }

        /// <summary>
        /// For example, 2 learned spells with spellsKnownAmount 4 gives "known spells: 2/4" on both
        /// the panel label and the toolbar label.
        /// </summary>
        public void updateSpellText()
        {
            spellsKnownText.text = "known spells: " + spellsLearned.Count.ToString() + "/" + spellsKnownAmount.ToString();
            spellsKnownTextToolbar.text = "known spells: " + spellsLearned.Count.ToString() + "/" + spellsKnownAmount.ToString();

            cantripsKnownText.text = "cantrips: " + cantripsLearned.Count.ToString() + "/" + cantripsKnownAmount.ToString();
            cantripsKnownTextToolbar.text = "cantrips: " + cantripsLearned.Count.ToString() + "/" + cantripsKnownAmount.ToString();
        }
    }
}
