/*
 * Manages two sets of titled notes, the player's and the dungeon master's, each shown in a regular
 * container and a toolbar container that receive matching pairs of note objects. The show-window
 * methods clear the input fields. onTapSave then checks that the title is unique and either builds
 * a new pair or, in edit mode, runs a coroutine that removes the old pair, builds the new one,
 * saves and reloads. Saving copies the notes from the active layout's container into a NoteSlot
 * list written with ES3, with player notes keyed by character name. Loading destroys both
 * containers' children and rebuilds them from that list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeltaBex
{
    public class UIDndNotesController : MonoBehaviour
    {
        public static UIDndNotesController instance;
        public GameObject playerAddNotesWindow, dmAddNotesWindow;
        public GameObject playerAddNotesToolbarWindow, dmAddNotesToolbarWindow;
        public TMP_InputField playerTitleInputField, playerTitleToolbarInputField;
        public TMP_InputField dmNotesTitleInputField, dmNotesTitleToolbarInputField;
        public TMP_InputField playerDescriptionInputField, playerDescriptionToolbarInputField;
        public TMP_InputField dmNotesDescriptionInputField, dmNotesDescriptionToolbarInputField;
        public Transform characterGroup;
        public Transform playerNotesContainer, playerNotesToolbarContainer;
        public Transform dmNotesContainer, dmNotesToolbarContainer;
        public GameObject notePrefab, noteWidePrefab;
        /// <summary>
        /// The DM and player warnings, each in both layouts; showNoteExistWarning switches all four
        /// together.
        /// </summary>
        public GameObject dmNoteExistWarning, dmNoteExistWarningToolbar;
        public GameObject playerNoteExistWarning, playerNoteExistWarningToolbar;

        /// <summary>
        /// Set only by loadCharacterNotes; until then player notes save under the bare
        /// "_playerNotes" key, since concatenating a null string adds nothing.
        /// </summary>
        string _characterName;
        /// <summary>
        /// Title the note had when editing began; used to find the old pair to remove and to let an
        /// edit keep its own title.
        /// </summary>
        string _currentNoteTitle;
        /// <summary>
        /// True from onEdit until either window is hidden. It switches onTapSave to the replace
        /// path and relaxes the duplicate check; player and DM notes share it.
        /// </summary>
        bool _isEdit;

        /// <summary>
        /// Scratch lists refilled by the saving methods right before each ES3.Save; between saves
        /// they do not follow the containers.
        /// </summary>
        List<NoteSlot> _playerNotes = new List<NoteSlot>();
        List<NoteSlot> _dmNotes = new List<NoteSlot>();

        /// <summary>
        /// Saved form of one note; ES3 stores lists of these, and loadNotes reads them back in list
        /// order.
        /// </summary>
        public struct NoteSlot
        {
            public string Title;
            public string Description;

            public NoteSlot(string title, string description)
            {
                Title = title;
                Description = description;
            }
        }

        void Start()
        {
            // Both note sets stay empty until loadDMNotes or loadCharacterNotes runs.
            instance = this;
        }

        /// <summary>
        /// Shows or hides the window for the active layout only. Showing clears the title and
        /// description fields of both layouts; hiding leaves them as they are and ends edit mode.
        /// Either way the warnings are hidden, and hotkeys are off while the window is open.
        /// </summary>
        public void showPlayerAddNotesWindow(bool isShow)
        {
            if(DndConfig.IS_TRANSPARENT_WINDOW)
            {
                playerAddNotesToolbarWindow.SetActive(isShow);
            }
            else
            {
                playerAddNotesWindow.SetActive(isShow);
            }
            
            if(!isShow)
            {
                _isEdit = false;
            }
            else
            {
                playerTitleInputField.text = "";
                playerTitleToolbarInputField.text = "";
                playerDescriptionInputField.text = "";
                playerDescriptionToolbarInputField.text = "";
            }

            showNoteExistWarning(false);
            UIDndHotkeyController.instance.canHotkey = (isShow == false);
        }

        /// <summary>
        /// Same as showPlayerAddNotesWindow for the DM window; hiding it also ends a player edit,
        /// because _isEdit is shared.
        /// </summary>
        public void showDMAddNotesWindow(bool isShow)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                dmAddNotesToolbarWindow.SetActive(isShow);
            }
            else
            {
                dmAddNotesWindow.SetActive(isShow);
            }

            if (!isShow)
            {
                _isEdit = false;
            }
            else
            {
                dmNotesTitleInputField.text = "";
                dmNotesTitleToolbarInputField.text = "";
                dmNotesDescriptionInputField.text = "";
                dmNotesDescriptionToolbarInputField.text = "";
            }

            showNoteExistWarning(false);
            UIDndHotkeyController.instance.canHotkey = (isShow == false);
        }

        /// <summary>
        /// Reads the title from the active layout's field. An empty title returns with the window
        /// still open, and so does a duplicate, which also shows the warning. Otherwise the new or
        /// edited note is built and the window is hidden.
        /// </summary>
        public void onTapSavePlayerNote()
        {
            string noteTitle = "";

            if(DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (playerTitleToolbarInputField.text.Length == 0)
                    return;

                noteTitle = playerTitleToolbarInputField.text;
            }
            else
            {
                if (playerTitleInputField.text.Length == 0)
                    return;

                noteTitle = playerTitleInputField.text;
            }

            if(_isEdit)
            {
                // In edit mode the check skips the note's original title. Editing "Map" and
                // keeping the name "Map" is allowed, while renaming it to an existing "Loot" shows
                // the warning.
                if (!isPlayerNoteExist(noteTitle))
                {
                    // StartCoroutine runs clearEditedPlayerNote at once, before the call below
                    // sets _isEdit false. The later steps read the input fields, which hiding the
                    // window does not clear.
                    StartCoroutine(refreshingPlayerEditedNote());
                }
                else
                {
                    showNoteExistWarning(true);
                    return;
                }
            }
            else
            {
                if (!isPlayerNoteExist(noteTitle))
                {
                    // The new pair goes to the top of both containers, so the save right after
                    // records it first.
                    generatePlayerNotePrefab();

                    savingPlayerNotes();
                }
                else
                {
                    showNoteExistWarning(true);
                    return;
                }
            }

            showPlayerAddNotesWindow(false);
        }

        /// <summary>
        /// Each wait lets the frame end, so objects destroyed or added in one step are settled
        /// before the next step reads the containers. The final reload rebuilds both containers
        /// from what was just saved.
        /// </summary>
        IEnumerator refreshingPlayerEditedNote()
        {
            clearEditedPlayerNote();

            yield return new WaitForEndOfFrame();

            generatePlayerNotePrefab();
            
            yield return new WaitForEndOfFrame();

            savingPlayerNotes();

            yield return new WaitForEndOfFrame();

            loadCharacterNotes(_characterName);
        }

        /// <summary>
        /// Same sequence as refreshingPlayerEditedNote for DM notes, ending with loadDMNotes.
        /// </summary>
        IEnumerator refreshingDMEditedNote()
        {
            clearEditedDMNote();

            yield return new WaitForEndOfFrame();

            generateDMNotePrefab();

            yield return new WaitForEndOfFrame();

            savingDMNotes();

            yield return new WaitForEndOfFrame();

            loadDMNotes();
        }

        /// <summary>
        /// Mirrors onTapSavePlayerNote for the DM fields, the DM containers and the DM save key.
        /// </summary>
        public void onTapSaveDMNote()
        {
            string noteTitle = "";

            if(DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (dmNotesTitleToolbarInputField.text.Length == 0)
                    return;

                noteTitle = dmNotesTitleToolbarInputField.text;
            }
            else
            {
                if (dmNotesTitleInputField.text.Length == 0)
                    return;

                noteTitle = dmNotesTitleInputField.text;
            }

            if (_isEdit)
            {
                if (!isDMNoteExist(noteTitle))
                {
                    StartCoroutine(refreshingDMEditedNote());
                }
                else
                {
                    showNoteExistWarning(true);
                    return;
                }
            }
            else
            {
                if (!isDMNoteExist(noteTitle))
                {
                    generateDMNotePrefab();

                    savingDMNotes();
                }
                else
                {
                    showNoteExistWarning(true);
                    return;
                }
            }

            showDMAddNotesWindow(false);
        }

        /// <summary>
        /// Switches all four warnings together, whichever window is open.
        /// </summary>
        public void showNoteExistWarning(bool isShow)
        {
            if(isShow)
            {
                dmNoteExistWarning.SetActive(true);
                dmNoteExistWarningToolbar.SetActive(true);
                playerNoteExistWarning.SetActive(true);
                playerNoteExistWarningToolbar.SetActive(true);
            }
            else
            {
                dmNoteExistWarning.SetActive(false);
                dmNoteExistWarningToolbar.SetActive(false);
                playerNoteExistWarning.SetActive(false);
                playerNoteExistWarningToolbar.SetActive(false);
            }
        }

        /// <summary>
        /// Scans only the regular container, in both layouts. Outside edit mode any equal title
        /// counts; in edit mode a match equal to _currentNoteTitle is skipped. The comparison is
        /// exact and case-sensitive, so "Map" and "map" count as different titles.
        /// </summary>
        bool isDMNoteExist(string titleInput)
        {
            foreach (Transform dmNotesInChild in dmNotesContainer)
            {
                if (_isEdit)
                {
                    if (dmNotesInChild.GetComponent<Note>().title == titleInput && dmNotesInChild.GetComponent<Note>().title != _currentNoteTitle)
                    {
                        return true;
                    }
                }
                else
                {
                    if (dmNotesInChild.GetComponent<Note>().title == titleInput)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Player counterpart of isDMNoteExist, with the same rules, over the player regular
        /// container.
        /// </summary>
        bool isPlayerNoteExist(string titleInput)
        {
            foreach (Transform playerNotesInChild in playerNotesContainer)
            {
                if (_isEdit)
                {
                    if (playerNotesInChild.GetComponent<Note>().title == titleInput && playerNotesInChild.GetComponent<Note>().title != _currentNoteTitle)
                    {
                        return true;
                    }
                }
                else
                {
                    if (playerNotesInChild.GetComponent<Note>().title == titleInput)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Removes every note titled _currentNoteTitle from both player containers. The toolbar
        /// loop reuses the regular container's child count, so it relies on both containers holding
        /// the same number of notes. Destroy is deferred to the end of the frame, so the indices
        /// stay valid while the loops run.
        /// </summary>
        void clearEditedPlayerNote()
        {
            int childCount = playerNotesContainer.childCount;

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (playerNotesContainer.GetChild(transformIndex).GetComponent<Note>().title == _currentNoteTitle)
                {
                    Destroy(playerNotesContainer.GetChild(transformIndex).gameObject);
                }
            }

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (playerNotesToolbarContainer.GetChild(transformIndex).GetComponent<Note>().title == _currentNoteTitle)
                {
                    Destroy(playerNotesToolbarContainer.GetChild(transformIndex).gameObject);
                }
            }
        }

        /// <summary>
        /// DM version of clearEditedPlayerNote, with the same equal-count rule for the two DM
        /// containers.
        /// </summary>
        void clearEditedDMNote()
        {
            int childCount = dmNotesContainer.childCount;

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (dmNotesContainer.GetChild(transformIndex).GetComponent<Note>().title == _currentNoteTitle)
                {
                    Destroy(dmNotesContainer.GetChild(transformIndex).gameObject);
                }
            }

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (dmNotesToolbarContainer.GetChild(transformIndex).GetComponent<Note>().title == _currentNoteTitle)
                {
                    Destroy(dmNotesToolbarContainer.GetChild(transformIndex).gameObject);
                }
            }
        }

        /// <summary>
        /// Removes every note with this title from both player containers, under the same
        /// equal-count rule. It then leaves saving and reloading to refreshingPlayerNotes, which
        /// runs after the objects are gone.
        /// </summary>
        public void onDeletePlayerNote(string noteTitle)
        {
            int childCount = playerNotesContainer.childCount;

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (playerNotesContainer.GetChild(transformIndex).GetComponent<Note>().title == noteTitle)
                {
                    Destroy(playerNotesContainer.GetChild(transformIndex).gameObject);
                }
            }

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (playerNotesToolbarContainer.GetChild(transformIndex).GetComponent<Note>().title == noteTitle)
                {
                    Destroy(playerNotesToolbarContainer.GetChild(transformIndex).gameObject);
                }
            }

            StartCoroutine(refreshingPlayerNotes());
        }

        /// <summary>
        /// DM version of onDeletePlayerNote, ending in refreshingDMNotes.
        /// </summary>
        public void onDeleteDMNote(string noteTitle)
        {
            int childCount = dmNotesContainer.childCount;

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (dmNotesContainer.GetChild(transformIndex).GetComponent<Note>().title == noteTitle)
                {
                    Destroy(dmNotesContainer.GetChild(transformIndex).gameObject);
                }
            }

            for (int transformIndex = 0; transformIndex < childCount; transformIndex++)
            {
                if (dmNotesToolbarContainer.GetChild(transformIndex).GetComponent<Note>().title == noteTitle)
                {
                    Destroy(dmNotesToolbarContainer.GetChild(transformIndex).gameObject);
                }
            }

            StartCoroutine(refreshingDMNotes());
        }

        /// <summary>
        /// Waits past the end of the frame and another 0.25 seconds before saving, so the deleted
        /// objects are no longer among the container's children. It waits again before reloading
        /// from the saved list.
        /// </summary>
        IEnumerator refreshingPlayerNotes()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.25f);

            savingPlayerNotes();

            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.25f);

            loadCharacterNotes(_characterName);
        }

        /// <summary>
        /// Same timing as refreshingPlayerNotes, for the DM notes.
        /// </summary>
        IEnumerator refreshingDMNotes()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.25f);

            savingDMNotes();

            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.25f);

            loadDMNotes();
        }

        /// <summary>
        /// Builds one regular and one wide note and puts each at sibling index 0, so the newest
        /// note sits at the top of both containers. Both take their title and description from the
        /// active layout's fields. The title is stored in Note.title for lookups and shown through
        /// noteTitleText.
        /// </summary>
        void generatePlayerNotePrefab()
        {
            GameObject note = Instantiate(notePrefab);
            GameObject noteWide = Instantiate(noteWidePrefab);

            note.transform.SetParent(playerNotesContainer, false);
            note.transform.SetSiblingIndex(0);

            noteWide.transform.SetParent(playerNotesToolbarContainer, false);
            noteWide.transform.SetSiblingIndex(0);

            if(DndConfig.IS_TRANSPARENT_WINDOW)
            {
                note.GetComponent<Note>().title = playerTitleToolbarInputField.text;
                note.GetComponent<Note>().noteTitleText.text = playerTitleToolbarInputField.text;
                noteWide.GetComponent<Note>().title = playerTitleToolbarInputField.text;
                noteWide.GetComponent<Note>().noteTitleText.text = playerTitleToolbarInputField.text;
                note.GetComponent<Note>().description = playerDescriptionToolbarInputField.text;
                noteWide.GetComponent<Note>().description = playerDescriptionToolbarInputField.text;
            }
            else
            {
                note.GetComponent<Note>().title = playerTitleInputField.text;
                note.GetComponent<Note>().noteTitleText.text = playerTitleInputField.text;
                noteWide.GetComponent<Note>().title = playerTitleInputField.text;
                noteWide.GetComponent<Note>().noteTitleText.text = playerTitleInputField.text;
                note.GetComponent<Note>().description = playerDescriptionInputField.text;
                noteWide.GetComponent<Note>().description = playerDescriptionInputField.text;

            }
        }

        /// <summary>
        /// DM version of generatePlayerNotePrefab; it reads the DM fields and fills the DM
        /// containers.
        /// </summary>
        void generateDMNotePrefab()
        {
            GameObject note = Instantiate(notePrefab);
            GameObject noteWide = Instantiate(noteWidePrefab);

            note.transform.SetParent(dmNotesContainer, false);
            note.transform.SetSiblingIndex(0);

            noteWide.transform.SetParent(dmNotesToolbarContainer, false);
            noteWide.transform.SetSiblingIndex(0);

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                note.GetComponent<Note>().title = dmNotesTitleToolbarInputField.text;
                note.GetComponent<Note>().noteTitleText.text = dmNotesTitleToolbarInputField.text;
                noteWide.GetComponent<Note>().title = dmNotesTitleToolbarInputField.text;
                noteWide.GetComponent<Note>().noteTitleText.text = dmNotesTitleToolbarInputField.text;
                note.GetComponent<Note>().description = dmNotesDescriptionToolbarInputField.text;
                noteWide.GetComponent<Note>().description = dmNotesDescriptionToolbarInputField.text;
            }
            else
            {
                note.GetComponent<Note>().title = dmNotesTitleInputField.text;
                note.GetComponent<Note>().noteTitleText.text = dmNotesTitleInputField.text;
                noteWide.GetComponent<Note>().title = dmNotesTitleInputField.text;
                noteWide.GetComponent<Note>().noteTitleText.text = dmNotesTitleInputField.text;
                note.GetComponent<Note>().description = dmNotesDescriptionInputField.text;
                noteWide.GetComponent<Note>().description = dmNotesDescriptionInputField.text;
            }
        }

        /// <summary>
        /// Rebuilds the list from the active layout's container, in top-to-bottom order, and writes
        /// it under "_playerNotes" and the character's name.
        /// </summary>
        void savingPlayerNotes()
        {
            _playerNotes.Clear();

            // Only the active layout's container is read. Both containers get notes in pairs at
            // the same index, so either gives the same order.
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                foreach (Transform playerNotesToolbarInChild in playerNotesToolbarContainer)
                {
                    NoteSlot slot;
                    slot = new NoteSlot();
                    slot.Title = playerNotesToolbarInChild.GetComponent<Note>().title;
                    slot.Description = playerNotesToolbarInChild.GetComponent<Note>().description;

                    _playerNotes.Add(slot);
                }
            }
            else
            {
                foreach (Transform playerNotesInChild in playerNotesContainer)
                {
                    NoteSlot slot;
                    slot = new NoteSlot();
                    slot.Title = playerNotesInChild.GetComponent<Note>().title;
                    slot.Description = playerNotesInChild.GetComponent<Note>().description;

                    _playerNotes.Add(slot);
                }
            }

            // Example: for the character "Aria" the key is "_playerNotesAria"; the list overwrites
            // any earlier value under that key.
            ES3.Save("_playerNotes" + _characterName, _playerNotes);
        }

        /// <summary>
        /// Same as savingPlayerNotes, but the DM list goes under the fixed key "_dmNotes", which
        /// does not depend on the character.
        /// </summary>
        void savingDMNotes()
        {
            _dmNotes.Clear();

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                foreach (Transform dmNotesToolbarInChild in dmNotesToolbarContainer)
                {
                    NoteSlot slot;
                    slot = new NoteSlot();
                    slot.Title = dmNotesToolbarInChild.GetComponent<Note>().title;
                    slot.Description = dmNotesToolbarInChild.GetComponent<Note>().description;

                    _dmNotes.Add(slot);
                }
            }
            else
            {
                foreach (Transform dmNotesInChild in dmNotesContainer)
                {
                    NoteSlot slot;
                    slot = new NoteSlot();
                    slot.Title = dmNotesInChild.GetComponent<Note>().title;
                    slot.Description = dmNotesInChild.GetComponent<Note>().description;

                    _dmNotes.Add(slot);
                }
            }

            ES3.Save("_dmNotes", _dmNotes);
        }

        /// <summary>
        /// Opens the window first, because showing it clears the fields. The note's title and
        /// description then go into the active layout's fields, and edit mode starts with the
        /// original title remembered.
        /// </summary>
        public void onEditPlayerNote(string noteTitle, string noteDescription)
        {
            showPlayerAddNotesWindow(true);

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                playerTitleToolbarInputField.text = noteTitle;
                playerDescriptionToolbarInputField.text = noteDescription;
            }
            else
            {
                playerTitleInputField.text = noteTitle;
                playerDescriptionInputField.text = noteDescription;
            }

            _currentNoteTitle = noteTitle;
            _isEdit = true;
        }

        /// <summary>
        /// DM version of onEditPlayerNote; it sets the same shared _isEdit and _currentNoteTitle.
        /// </summary>
        public void onEditDMNote(string noteTitle, string noteDescription)
        {
            showDMAddNotesWindow(true);

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                dmNotesTitleToolbarInputField.text = noteTitle;
                dmNotesDescriptionToolbarInputField.text = noteDescription;
            }
            else
            {
                dmNotesTitleInputField.text = noteTitle;
                dmNotesDescriptionInputField.text = noteDescription;
            }

            _currentNoteTitle = noteTitle;
            _isEdit = true;
        }

        public void loadDMNotes()
        {
            loadNotes("_dmNotes", dmNotesContainer, dmNotesToolbarContainer);
        }

        /// <summary>
        /// Works like loadDMNotes, with the notes saved under the character's name.
        /// </summary>
        public void loadCharacterNotes(string characterName)
        {
            // Stores the name first, so later saves and reloads of player notes use this
            // character's key.
            _characterName = characterName;
            loadNotes("_playerNotes" + characterName, playerNotesContainer, playerNotesToolbarContainer);
        }

        /// <summary>
        /// Does nothing when the key is absent, leaving the current notes on screen. Otherwise it
        /// destroys the children of both containers and adds one regular and one wide note per
        /// saved slot, in list order, so the note saved first is at the top again. The destroyed
        /// children stay until the frame ends, while the new notes are added after them.
        /// </summary>
        void loadNotes(string key, Transform notesContainer, Transform notesToolbarContainer)
        {
            if (ES3.KeyExists(key))
            {
                foreach (Transform notesInChild in notesContainer)
                {
                    Destroy(notesInChild.gameObject);
                }

                foreach (Transform notesToolbarInChild in notesToolbarContainer)
                {
                    Destroy(notesToolbarInChild.gameObject);
                }

                var notes = ES3.Load<List<NoteSlot>>(key);
                foreach (NoteSlot note in notes)
                {
                    GameObject noteOBJ = Instantiate(notePrefab);
                    GameObject noteWide = Instantiate(noteWidePrefab);

                    noteOBJ.transform.SetParent(notesContainer, false);
                    noteWide.transform.SetParent(notesToolbarContainer, false);

                    noteOBJ.GetComponent<Note>().title = note.Title;
                    noteOBJ.GetComponent<Note>().noteTitleText.text = note.Title;
                    noteWide.GetComponent<Note>().title = note.Title;
                    noteWide.GetComponent<Note>().noteTitleText.text = note.Title;
                    noteOBJ.GetComponent<Note>().description = note.Description;
                    noteWide.GetComponent<Note>().description = note.Description;
                }
            }
        }
    }
}
