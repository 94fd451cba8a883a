/*
 * Loads a Ready Player Me avatar from the URL typed in the dungeon master's or the player's field,
 * chosen by UIDndGameController.instance.isDungeonMaster, and mounts it under targetParent.
 * LoadRPMAvatar starts the load and shows a loading status. AvatarLoadedCallback then clears both
 * statuses, turns off the camera controller and map miniatures, parents and positions the new
 * avatar, and destroys the previous one. The enabled toggles hide or show targetParent, and the
 * mounted avatar with it.
 */
using UnityEngine;
using TMPro;
using Wolf3D.ReadyPlayerMe.AvatarSDK;
using UnityEngine.UI;

namespace TeltaBex
{
    public class ReadyPlayerMeLoadAvatar : MonoBehaviour
    {
        public static ReadyPlayerMeLoadAvatar instance;
        public TMP_InputField avatarDmUrlField;
        public TMP_InputField avatarPlayerUrlField;

        public Toggle avatarDmEnabledToggle;
        public Toggle avatarPlayerEnabledToggle;

        public TextMeshProUGUI dmAvatarStatus;
        public TextMeshProUGUI playerAvatarStatus;

        public GameObject currentAvatar;

        public Transform targetParent;
        public Vector3 halfBodyAvatarPos;
        public Vector3 originalAvatarPos;

        private void Start() 
        {
            // instance is set in Start, so it is null for code that runs before this object's
            // Start.
            instance = this;
        }

        public void onTapReadyPlayerMeHelp()
        {
            Application.OpenURL("https://www.guides.example/ready-player-me-guide");
        }

        /// <summary>
        /// Only the current role's toggle is read. When that toggle is on, targetParent is hidden;
        /// when it is off, targetParent is shown. The other role's toggle is ignored.
        /// </summary>
        public void onToggleAvatarEnabled()
        {
            if(UIDndGameController.instance.isDungeonMaster)
            {
                if(avatarDmEnabledToggle.isOn)
                {
                    targetParent.gameObject.SetActive(false);
                    return;
                }

                targetParent.gameObject.SetActive(true);
                return;

            }
            else
            {
                if(avatarPlayerEnabledToggle.isOn)
                {
                    targetParent.gameObject.SetActive(false);
                    return;
                }

                targetParent.gameObject.SetActive(true);
                return;
            }
        }

        /// <summary>
        /// currentAvatar is not cleared here. After Unity destroys the object, its overloaded ==
        /// null reports true, so the later check in AvatarLoadedCallback skips it.
        /// </summary>
        public void DestroyAvatar()
        {
            if (currentAvatar != null)
            {
                Destroy(currentAvatar);
            } 
        }
        public void LoadRPMAvatar()
        {
            // A new AvatarLoader is made for each call. If two loads are in flight, each
            // completion runs AvatarLoadedCallback and replaces currentAvatar.
            AvatarLoader avatarLoader = new AvatarLoader();
            if(UIDndGameController.instance.isDungeonMaster)
            {
                avatarLoader.LoadAvatar(avatarDmUrlField.text, AvatarImportedCallback, AvatarLoadedCallback);
            }
            else
            {
                avatarLoader.LoadAvatar(avatarPlayerUrlField.text, AvatarImportedCallback, AvatarLoadedCallback);
            }
            
            if(UIDndGameController.instance.isDungeonMaster)
            {
                dmAvatarStatus.text = "Loading...";
            }
            else
            {
                playerAvatarStatus.text = "Loading...";
            }
            
            
        }

        private void AvatarImportedCallback(GameObject avatar)
        {
            Debug.Log("Avatar Imported!");
        }

        private void AvatarLoadedCallback(GameObject avatar, AvatarMetaData metaData)
        {
            // Both status labels are cleared regardless of which role started the load.
            dmAvatarStatus.text = "";
            playerAvatarStatus.text = "";

            UIDndCameraController.instance.disableCamera();
            UIDndCameraController.instance.enablePlayerMiniatureToggle.isOn = false;
            UIDndMapController.instance.hideAllMiniatures();

            Debug.Log("Avatar Loaded!");
            // With worldPositionStays set to false, the localPosition assigned below is relative
            // to targetParent.
            avatar.transform.SetParent(targetParent, false); 
            avatar.AddComponent<EyeAnimationHandler>();
            avatar.AddComponent<VoiceHandler>();

        
            // If a child named Wolf3D.Avatar_Renderer_Outfit_Top exists, the avatar is placed at
            // originalAvatarPos. Otherwise it is placed at halfBodyAvatarPos.
            if(avatar.transform.Find("Wolf3D.Avatar_Renderer_Outfit_Top"))
            {
                avatar.transform.localPosition = originalAvatarPos;
                Debug.Log("AvatarViewCameraBehavior original camera position");
            }
            else
            {
                avatar.transform.localPosition = halfBodyAvatarPos;
                Debug.Log("AvatarViewCameraBehavior halfBody camera position");
            }

            // The old avatar is destroyed only after the new one is parented and positioned.
            // currentAvatar then points at the new one.
            if (currentAvatar != null)
            {
                Destroy(currentAvatar);
            }

            currentAvatar = avatar;

           
        }
    }
}
