/*
 * Holds one user's id, name, race and profile picture with its URL.
 */
using UnityEngine;

namespace TeltaBex {
    public class DndUser : MonoBehaviour {
        public string profileTextureURL = "";
        public string userId;
        public string playerName;
        public string characterRace;
        public Texture profileTexture;
    }
}
