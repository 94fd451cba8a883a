/*
 * Stores a saved scene setup: name, background, weather, items, music and volume. applyShortcut
 * copies the selections into UIDndPlayerPanelController, sets the volume, calls
 * applyEnvironmentsToAll and sends the items over the network. Edit and delete taps pass this
 * object to UIDndShortcutsController.
 */
using UnityEngine;
using TMPro;

namespace TeltaBex {
    public class Shortcut : MonoBehaviour {
        public TextMeshProUGUI nameText;
        public string shortcutName = "", background = "", weather = "", items = "", music = "", map ="";
        public float musicVolume;
        public bool isCustomBackground, isCustomItem;
        
        public void setShortcutTitle(){
            nameText.text = shortcutName;
        }

        public void setInfo(string shortcutNameIn, string backgroundIn, string weatherIn, string itemsIn, string musicIn,  string musicVolumeIn, string isCustomBackgroundIn, string isCustomItemIn){
            shortcutName = shortcutNameIn;
            background = backgroundIn;
            weather = weatherIn;
            items = itemsIn;
            music = musicIn;
            // The volume arrives as text and is parsed with float.Parse. Each flag is true only
            // for the exact text "True", so "true" or "1" reads as false.
            musicVolume = float.Parse(musicVolumeIn);
            isCustomBackground = isCustomBackgroundIn == "True";
            isCustomItem = isCustomItemIn == "True";
            nameText.text = shortcutName;
        }

        public void applyShortcut(){
            // The four selections are assigned before applyEnvironmentsToAll is called at the end.
            UIDndPlayerPanelController.instance.backgroundSelected = background;
            UIDndPlayerPanelController.instance.weatherSelected = weather;
            UIDndPlayerPanelController.instance.itemSelected = items;
            UIDndPlayerPanelController.instance.musicSelected = music;
            // The form never sets the volume, so a saved 0 leaves the current level.
            if (musicVolume > 0) DndAudioController.instance.onDMVolumeChange(musicVolume);
            UIDndPlayerPanelController.instance.applyEnvironmentsToAll();
            DndNetworkController.instance.sendEventShowItem("", items);
        }

        //SceneSelectMenu
        public void onTapEditShortcut(){
            UIDndShortcutsController.instance.onTapEditShortcut(this);
        }

        public void onTapDeleteShortcut(){
            UIDndShortcutsController.instance.deleteShortcut(this);
        }

        
        
    }
}
