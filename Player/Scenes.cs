using System;
using System.Reflection;
using DorreRel;
using TeltaBex;
using UnityEngine;
using UnityEngine.EventSystems;
using BNB;

namespace Player
{
    // The scenes the start can load, built in code: the objects a saved scene holds, each with the components
    // that find each other with GetComponent; the engine stand-in fills their serialized fields on load.
    public static partial class Scenes
    {
        // Each method named <Name>Scene builds the scene <Name>.
        public static void Register()
        {
            foreach (MethodInfo method in typeof(Scenes).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (method.Name.EndsWith("Scene") && method.GetParameters().Length == 0)
                {
                    PlayerLoop.Scenes[method.Name.Substring(0, method.Name.Length - "Scene".Length)] = (Action)System.Delegate.CreateDelegate(typeof(Action), method);
                }
            }
        }

        static GameObject Add(string name, params Type[] components)
        {
            return new GameObject(name, components);
        }

        // Sets a field on every component of the scene that has it, as the scene's saved references do.
        static void Wire(string field, UnityEngine.Object value)
        {
            foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true))
            {
                FieldInfo f = behaviour.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null && f.FieldType.IsInstanceOfType(value) && f.GetValue(behaviour) == null) f.SetValue(behaviour, value);
            }
        }

        // Gives fields of a scene component the hidden windows and warnings that a saved scene holds closed.
        static void Hide<T>(params string[] fields) where T : Component
        {
            T owner = UnityEngine.Object.FindObjectOfType<T>(true);
            foreach (string field in fields)
            {
                FieldInfo f = typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var hidden = typeof(Component).IsAssignableFrom(f.FieldType) ? new GameObject(field, f.FieldType) : new GameObject(field);
                hidden.transform.SetParent(owner.transform, false);
                hidden.SetActive(false);
                f.SetValue(owner, f.FieldType == typeof(GameObject) ? (object)hidden : hidden.GetComponent(f.FieldType));
            }
        }

        // Runs once the scene is loaded and its fields filled, before its first frame: for what a saved scene holds in the
        // prefabs and dropdowns that the engine makes for the fields only then.
        static void Loaded(Action action)
        {
            UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> loaded = null;
            loaded = (scene, mode) =>
            {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= loaded;
                action();
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += loaded;
        }

        // Gives dropdowns the options that a saved scene holds.
        static void Options(string[] texts, params TMPro.TMP_Dropdown[] dropdowns)
        {
            foreach (TMPro.TMP_Dropdown dropdown in dropdowns)
            {
                dropdown.options = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(texts, text => new TMPro.TMP_Dropdown.OptionData(text)));
            }
        }

        // The tabletop: sign-in, the main menu, rooms, sheets, dice, map and video.
        static void TeltaBexScene()
        {
            GameObject camera = Add("Main Camera", typeof(Camera), typeof(CameraDevice), typeof(BanubaSDKManager), typeof(ConferenceVirtualCamera), typeof(UnityCapture), typeof(SwitchCameraController));
            camera.tag = "MainCamera";
            Add("EventSystem", typeof(EventSystem));
            Add("DorreRel", typeof(EventActionManager), typeof(UIWarningController), typeof(MediaController));
            Add("Network", typeof(DndNetworkController), typeof(MapController), typeof(UIDndMapController), typeof(UIDndBackgroundController), typeof(FogOfWarController));
            Add("Game", typeof(UIDndGameController), typeof(UIDndMessageController));
            foreach (Type controller in new[]
            {
                typeof(TalmeRixAuth), typeof(VersionController), typeof(VirtualConferenceCall), typeof(AnalyticsController), typeof(CursorController),
                typeof(UIDndPlayerController), typeof(UIDungeonMasterController), typeof(UIDndPlayerPanelController), typeof(CharacterController),
                typeof(UIDndCharacterController), typeof(UIDndCharacterLevelController), typeof(UIDndAbilitiesController), typeof(UIDndSpellsController),
                typeof(UIDndInventoryController), typeof(UIDndItemController), typeof(UIDndDiceController), typeof(UIDndCombatController),
                typeof(UIDndConditionController), typeof(UIDndActionController), typeof(UIDndPropController), typeof(UIDndNPCController),
                typeof(UIDnd2DCreaturesController), typeof(UIDndNotesController), typeof(UIDndShortcutsController), typeof(UIDndHotkeyController),
                typeof(UIDndTooltipController), typeof(UIDndImagesController), typeof(UIDndLayoutController), typeof(UIDndWeatherController),
                typeof(UIDndAudioController), typeof(DndAudioController), typeof(UIDndCameraController), typeof(UIDndSetUpCameraController),
                typeof(UIDndVideoConferenceController), typeof(GreenScreenPlayerController), typeof(UIDndFeedbackController), typeof(UploadManager),
                typeof(ReadyPlayerMeLoadAvatar), typeof(RightClickNPCMenu), typeof(TokenRightClickCanvas)
            })
            {
                Add(controller.Name, controller);
            }
            Add("FaceMaskActionUnits", typeof(FaceMaskActionUnits)).transform.SetParent(Add("Face", typeof(FaceController)).transform);
            Wire("mainCamera", camera);
            Hide<TalmeRixAuth>("updateVersionWarningGroup", "signUpFrame", "signInFrame", "signUpWarning", "incorrectSignInWarning");
            Hide<UIDndGameController>("mainMenu", "authGroup", "settingsWindow", "eraseDataWindow", "quitAppCanvas", "dmLeftWindow", "dmLeftWindowToolbar", "dmToolbarQuitWindow", "playerToolbarQuitWindow");
            Hide<CharacterController>("deleteCharacterWindow");
            Hide<UIDndCharacterController>("addCharacterWindow");
            Hide<UIDndSpellsController>("addRemoveSpellWindow", "deleteSpellLevelWarning");
            Hide<UIDndInventoryController>("addInventoryWindow");
            Hide<UIWarningController>("internetWarning", "noWifi");
            Hide<DndNetworkController>("roomNotFoundText");
            Hide<UIDndFeedbackController>("playerFeedbackGameFrameForm", "playerFeedbackToolbarForm", "dmFeedbackGameFrameForm", "dmFeedbackToolbarForm");
            // Typing a room code hides "room not found" again.
            Loaded(() => UnityEngine.Object.FindObjectOfType<UIDndGameController>().playerRoomCodeInputField.onValueChanged.AddListener(UnityEngine.Object.FindObjectOfType<DndNetworkController>().onPlayerCodeInputValueChange));
            Loaded(() =>
            {
                // The sheet's row prefabs carry the tags its lists are read back by; a reset puts each dropdown on its first option, so d20 comes first.
                CharacterController sheet = UnityEngine.Object.FindObjectOfType<CharacterController>();
                UIDndSpellsController spells = UnityEngine.Object.FindObjectOfType<UIDndSpellsController>();
                UIDndInventoryController inventory = UnityEngine.Object.FindObjectOfType<UIDndInventoryController>();
                sheet.characterPrefab.tag = "Character";
                foreach (GameObject row in new[] { sheet.abilityPrefab, sheet.savingThrowPrefab, sheet.skillPrefab, sheet.spellLevelGroupPrefab,
                    sheet.spellLevelGroupPrefab.GetComponent<CharacterSpellLevel>().spellPrefab, spells.spellPrefab, inventory.inventoryPrefab, inventory.inventoryMiscPrefab })
                {
                    row.tag = "CharacterProperty";
                }
                Options(new[] { "d20", "d4", "d6", "d8", "d10", "d12" }, sheet.abilityDiceTypeDropdown, sheet.initDiceTypeDropdown, sheet.savingThrowDiceTypeDropdown,
                    sheet.skillDiceTypeDropdown, spells.saveDiceTypeDropdown, spells.damageDiceTypeDropdown, inventory.damageDiceTypeDropdown);
                Options(new[] { "STR", "DEX", "CON", "INT", "WIS", "CHA" }, sheet.skillPrefab.GetComponent<CharacterSkill>().skillAbilityDropdown, inventory.hitAbilityDropdown);
                Options(new[] { "None", "Light", "Finesse", "Versatile", "Two-Handed", "Heavy" }, inventory.inventoryPropertyDropdown);
            });
        }
    }
}
