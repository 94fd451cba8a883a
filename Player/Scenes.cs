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
            GameObject bodyCostumeGroup = Add("bodyCostumeGroup", typeof(BodyTrack));
            bodyCostumeGroup.GetComponent<BodyTrack>().face = UnityEngine.Object.FindObjectOfType<FaceController>().transform;
            Wire("bodyCostumeGroup", bodyCostumeGroup);
            // The camera canvas that the game and the layout switch on for toolbar mode carries the toolbar window, off until then.
            GameObject cameraUI = Add("cameraUI", typeof(TransparentWindow));
            cameraUI.SetActive(false);
            Wire("cameraUI", cameraUI);
            Wire("transparentWindow", cameraUI.GetComponent<TransparentWindow>());
            Wire("mainCamera", camera);
            Wire("gameCamera", Add("Game Camera", typeof(Camera)).GetComponent<Camera>());
            Hide<TalmeRixAuth>("updateVersionWarningGroup", "signUpFrame", "signInFrame", "signUpWarning", "incorrectSignInWarning");
            Hide<UIDndGameController>("mainMenu", "authGroup", "settingsWindow", "eraseDataWindow", "quitAppCanvas", "dmLeftWindow", "dmLeftWindowToolbar", "dmToolbarQuitWindow", "playerToolbarQuitWindow");
            Hide<CharacterController>("deleteCharacterWindow");
            Hide<UIDndCharacterController>("addCharacterWindow");
            Hide<UIDndSpellsController>("addRemoveSpellWindow", "deleteSpellLevelWarning");
            Hide<UIDndInventoryController>("addInventoryWindow");
            Hide<UIWarningController>("internetWarning", "noWifi");
            Hide<DndNetworkController>("roomNotFoundText");
            Hide<UIDndFeedbackController>("playerFeedbackGameFrameForm", "playerFeedbackToolbarForm", "dmFeedbackGameFrameForm", "dmFeedbackToolbarForm");
            Hide<UIDndDiceController>("diceRightClickMenu");
            Hide<UIDndSetUpCameraController>("setUpCameraCanvas", "selectCameraInstructionFrame", "googleMeetInstructions", "skypeInstructions", "zoomInstructions");
            DiceButtons();
            MediaWindows();
            MapTools();
            Costumes();
            Loaded(() =>
            {
                // The green-screen sliders' ranges as the saved scene holds them: scale from half to three times, spin a full turn.
                GreenScreenPlayerController greenScreen = UnityEngine.Object.FindObjectOfType<GreenScreenPlayerController>();
                foreach (UnityEngine.UI.Slider scale in new[] { greenScreen.dmGreenScreenScaleSlider, greenScreen.playerGreenScreenScaleSlider }) { scale.minValue = 0.5f; scale.maxValue = 3; }
                foreach (UnityEngine.UI.Slider spin in new[] { greenScreen.dmGreenScreenSpinSlider, greenScreen.playerGreenScreenSpinSlider }) { spin.minValue = -180; spin.maxValue = 180; }
            });
            // Typing a room code hides "room not found" again.
            Loaded(() => UnityEngine.Object.FindObjectOfType<UIDndGameController>().playerRoomCodeInputField.onValueChanged.AddListener(UnityEngine.Object.FindObjectOfType<DndNetworkController>().onPlayerCodeInputValueChange));
            // Typing in the sign-up or sign-in fields hides their warning again.
            Loaded(() =>
            {
                TalmeRixAuth auth = UnityEngine.Object.FindObjectOfType<TalmeRixAuth>();
                foreach (TMPro.TMP_InputField field in new[] { auth.signUpEmailInputField, auth.signUpPasswordInputField, auth.signUpDiscordInputField }) field.onValueChanged.AddListener(auth.onEditSignUpInputFields);
                foreach (TMPro.TMP_InputField field in new[] { auth.signInEmailInputField, auth.signInPasswordField }) field.onValueChanged.AddListener(auth.onEditSignInInputFields);
            });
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
            Loaded(() =>
            {
                // The scene-shortcut form's choices: the built-in backgrounds, weathers, items and clips, and "Custom" for a typed link;
                // the backgrounds and items in the form that an edit looks them up by, only their first letter upper case.
                UIDndShortcutsController shortcuts = UnityEngine.Object.FindObjectOfType<UIDndShortcutsController>();
                Options(new[] { "--Select--", "Room", "Cave", "Desert", "Forest", "Mountain", "Shop", "Town", "Throne", "3d crypt", "3d inn", "3d forest", "3d ship", "3d winter forest", "Custom" },
                    shortcuts.backgroundDropdown, shortcuts.toolbarBackgroundDropdown);
                Options(new[] { "--Select--", "Fog", "Rain", "Snow" }, shortcuts.weatherDropdown, shortcuts.toolbarWeatherDropdown);
                Options(new[] { "--Select--", "Potion", "Scroll", "Steel sword", "Custom" }, shortcuts.itemDropdown, shortcuts.toolbarItemDropdown);
                Options(new[] { "--Select--", "Cave", "Harbor", "Haunted Forest", "Swamp", "Tavern", "Town" }, shortcuts.musicDropdown, shortcuts.toolbarMusicDropdown);
            });
            Loaded(() =>
            {
                // The thrown dice and the dice shown above the videos, as their saved prefabs hold them.
                UIDndDiceController dice = UnityEngine.Object.FindObjectOfType<UIDndDiceController>();
                GameObject[] prefabs = { dice.d4Prefab, dice.d6Prefab, dice.d8Prefab, dice.d10Prefab, dice.d12Prefab, dice.d20Prefab };
                GameObject[] uiPrefabs = { dice.d4UIPrefab, dice.d6UIPrefab, dice.d8UIPrefab, dice.d10UIPrefab, dice.d12UIPrefab, dice.d20UIPrefab };
                for (int i = 0; i < prefabs.Length; i++)
                {
                    DicePrefab(prefabs[i], new[] { 4, 6, 8, 10, 12, 20 }[i], false);
                    DicePrefab(uiPrefabs[i], new[] { 4, 6, 8, 10, 12, 20 }[i], true);
                }
            });
        }

        // The sheet's dice buttons that a right click opens the dice menu on: a d20, an ability check, an attack, initiative,
        // a saving throw and a skill, the skill's bonus shown in its child bonusSkillButton/skillModifierText.
        static void DiceButtons()
        {
            Transform diceButtons = Add("DiceButtons").transform;
            foreach (string kind in new[] { "isD20", "isAbilityCheck", "isAttack", "isRollInit", "isSave", "isSkill" })
            {
                GameObject button = Add(kind.Substring(2) + "DiceButton", typeof(RightClickDiceButton));
                button.transform.SetParent(diceButtons, false);
                typeof(RightClickDiceButton).GetField(kind).SetValue(button.GetComponent<RightClickDiceButton>(), true);
            }
            RightClickDiceButton[] buttons = diceButtons.GetComponentsInChildren<RightClickDiceButton>();
            buttons[1].ability = "STR";
            buttons[4].saveAbility = "DEX";
            buttons[5].skill = "Stealth";
            // Made once the fields are filled, so that no other field of the scene is given this text.
            Loaded(() =>
            {
                GameObject bonus = Add("bonusSkillButton");
                bonus.transform.SetParent(buttons[5].transform, false);
                GameObject text = Add("skillModifierText", typeof(TMPro.TextMeshProUGUI));
                text.transform.SetParent(bonus.transform, false);
                buttons[5].skillModifierText = text.GetComponent<TMPro.TextMeshProUGUI>();
            });
        }

        // A die's prefab: its Dice with the flag of its type and its face table, where entry n turns face n straight up
        // (faces n and N+1-n opposite), its DiceHighlight, Rigidbody, collider and renderer.
        static void DicePrefab(GameObject prefab, int faces, bool isUI)
        {
            float phi = (1 + Mathf.Sqrt(5)) / 2;
            Vector3[] half = faces == 6 ? new[] { Vector3.up, Vector3.forward, Vector3.right }
                : faces == 8 ? new[] { new Vector3(1, 1, 1), new Vector3(-1, 1, 1), new Vector3(-1, 1, -1), new Vector3(1, 1, -1) }
                : faces == 10 ? System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, 5), k => new Vector3(Mathf.Cos(k * 72 * Mathf.Deg2Rad), 0.5f, Mathf.Sin(k * 72 * Mathf.Deg2Rad))))
                : faces == 12 ? new[] { new Vector3(0, 1, phi), new Vector3(0, -1, phi), new Vector3(1, phi, 0), new Vector3(-1, phi, 0), new Vector3(phi, 0, 1), new Vector3(phi, 0, -1) }
                : faces == 20 ? new[] { new Vector3(1, 1, 1), new Vector3(1, 1, -1), new Vector3(1, -1, 1), new Vector3(-1, 1, 1), new Vector3(0, 1 / phi, phi),
                    new Vector3(0, -1 / phi, phi), new Vector3(1 / phi, phi, 0), new Vector3(-1 / phi, phi, 0), new Vector3(phi, 0, 1 / phi), new Vector3(phi, 0, -1 / phi) }
                : new Vector3[0];
            var normals = new System.Collections.Generic.List<Vector3>(half);
            for (int i = half.Length - 1; i >= 0; i--) normals.Add(-half[i]);
            if (faces == 4) normals.AddRange(new[] { new Vector3(1, 1, 1), new Vector3(1, -1, -1), new Vector3(-1, 1, -1), new Vector3(-1, -1, 1) });
            var angles = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(normals, normal => Quaternion.FromToRotation(normal.normalized, Vector3.up).eulerAngles));

            Dice dice = prefab.GetComponent<Dice>();
            dice.isUI = isUI;
            dice.isD4 = faces == 4;
            dice.isD6 = faces == 6;
            dice.isD8 = faces == 8;
            dice.isD10 = faces == 10;
            dice.isD12 = faces == 12;
            dice.isD20 = faces == 20;
            dice.d4Angles = dice.isD4 ? angles : dice.d4Angles;
            dice.d6Angles = dice.isD6 ? angles : dice.d6Angles;
            dice.d8Angles = dice.isD8 ? angles : dice.d8Angles;
            dice.d10Angles = dice.isD10 ? angles : dice.d10Angles;
            dice.d12Angles = dice.isD12 ? angles : dice.d12Angles;
            dice.d20Angles = dice.isD20 ? angles : dice.d20Angles;
            prefab.GetComponent<DiceHighlight>();
            prefab.GetComponent<Rigidbody>();
            if (faces == 6) prefab.GetComponent<BoxCollider>();
            else prefab.GetComponent<MeshCollider>();
            prefab.GetComponent<MeshRenderer>();
        }
    }
}
