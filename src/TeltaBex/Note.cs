/*
 * Holds a note's title and description and sends edit and delete taps to UIDndNotesController,
 * choosing the DM or player call from the current role. Delete passes only the title, which is all
 * the controller receives to pick the note.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeltaBex {
    public class Note : MonoBehaviour {
        public string title;
        public string description;
        public TextMeshProUGUI noteTitleText;

        public void onTapEdit(){
            if(UIDndGameController.instance.isDungeonMaster){
                UIDndNotesController.instance.onEditDMNote(title, description);
            }else{
                UIDndNotesController.instance.onEditPlayerNote(title, description);
            }
        }

        public void onTapDelete(){
            if(UIDndGameController.instance.isDungeonMaster){
                UIDndNotesController.instance.onDeleteDMNote(title);
            }else{
                UIDndNotesController.instance.onDeletePlayerNote(title);
            }
        }

    }
}
