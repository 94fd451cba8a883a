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
        }
    }
}
