using System;
using MoveAndZoomFeature;
using ScaleTool;
using TeltaBex;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        // The tabletop's map as its saved scene holds it: the map camera looking straight down, which pans and zooms; the
        // scene of the map and its floor, which a click on the map hits; the one fog the game master and the players
        // share; the scaler with its four corner handles, shown on a picked token; the closed creature windows and the menu
        // of a right-clicked token; the map scale sliders wired; the token prefabs tagged and with the colliders a click
        // picks them by; a player's own token, which the player drags to move their view on a 2D map, and the background
        // camera group, dragged on a 3D map; the combat tracker's NPC row with its fields under the names a duplicate is
        // filled by; the built-in maps' blank art with the size of an imported map texture; the icons of the conditions bar.
        static void MapTools()
        {
            GameObject mapCamera = Add("Map Camera", typeof(Camera), typeof(MoveAndZoomController));
            mapCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
            mapCamera.GetComponent<Camera>().depth = 1;
            GameObject backgroundScene = Add("backgroundScene");
            Wire("backgroundScene", backgroundScene);
            Wire("backgroundScene", backgroundScene.transform);
            GameObject backgroundCameraGroup = Add("backgroundCameraGroup", typeof(BoxCollider));
            backgroundCameraGroup.tag = "backgroundCamera";
            // Its collider lies behind it, off the 2D player token at the origin, which a player drags by the same tag.
            backgroundCameraGroup.GetComponent<BoxCollider>().center = new Vector3(0, 0, -1);
            backgroundCameraGroup.transform.SetParent(backgroundScene.transform, false);
            Wire("backgroundCameraGroup", backgroundCameraGroup.transform);
            GameObject floor = Add("Floor", typeof(MeshCollider));
            floor.transform.SetParent(backgroundScene.transform, false);
            floor.tag = "floor";
            floor.transform.position = new Vector3(0, -0.05f, 0);
            floor.transform.localScale = new Vector3(200, 0.01f, 200);
            Add("FogOfWar", typeof(FoW.FogOfWarTeam));

            CornerController scaler = Add("spriteContainer", typeof(CornerController)).GetComponent<CornerController>();
            scaler.MinScale = 0.1f;
            scaler.MaxScale = 10f;
            foreach (string corner in new[] { "topRight", "bottomRight", "bottomLeft", "topLeft" })
            {
                GameObject handle = Add(corner + "Corner", typeof(Corner), typeof(BoxCollider));
                handle.tag = "corner";
                handle.transform.SetParent(scaler.transform, false);
                handle.GetComponent<Corner>().cornerType = (Corner.CornerType)Enum.Parse(typeof(Corner.CornerType), corner, true);
                typeof(CornerController).GetField(corner + "Corner").SetValue(scaler, handle.GetComponent<Corner>());
                Wire(corner + "Collider", handle.GetComponent<BoxCollider>());
            }
            scaler.gameObject.SetActive(false);
            Wire("cornerController", scaler);
            Wire("spriteContainer", scaler.transform);
            Wire("mapCamera", mapCamera.GetComponent<Camera>());
            Wire("currentCamera", mapCamera.GetComponent<Camera>());

            Hide<MapController>("add2DCreatureWindow", "add3DCreatureWindow");
            MapController map = UnityEngine.Object.FindObjectOfType<MapController>(true);
            // The player-token prefab holds only what its saved prefab does, so that it answers no other component; it is
            // kept out of the scene under a closed holder.
            GameObject prefabs = Add("Prefabs");
            prefabs.SetActive(false);
            GameObject playerToken = Add("playerTokenPrefab", typeof(MapPlayerToken), typeof(BoxCollider));
            playerToken.tag = "playerToken";
            playerToken.transform.SetParent(prefabs.transform, false);
            Wire("playerTokenPrefab", playerToken);
            Wire("creature2DWindow", map.add2DCreatureWindow);
            GameObject tokenMenu = UnityEngine.Object.FindObjectOfType<TokenRightClickCanvas>(true).gameObject;
            Wire("tokenRightClickCanvas", tokenMenu.transform);
            tokenMenu.SetActive(false);
            Loaded(() =>
            {
                map.tokensScale = 1;
                map.followMouse.SetActive(false);
                map.playersSpawnPoint.gameObject.SetActive(false);
                map.originalTokenLocationSprite.gameObject.SetActive(false);
                map.creatureTokenPrefab.tag = "creatureToken";
                map.creatureTokenPrefab.GetComponent<MapCreatureToken>();
                map.creatureTokenPrefab.GetComponent<TokenRightClick>();
                map.creatureTokenPrefab.GetComponent<BoxCollider>().enabled = false;
                CombatPlayer npc = UnityEngine.Object.FindObjectOfType<UIDndCombatController>().npcPrefab.GetComponent<CombatPlayer>();
                npc.initiativeInputField.name = "npcInitInputField";
                npc.hpInputField.name = "npcHPInputfield";
                UIDndMapController mapScale = UnityEngine.Object.FindObjectOfType<UIDndMapController>();
                foreach (Texture builtIn in new[] { mapScale.dungeonMapTexture, mapScale.parkMapTexture, mapScale.snowMapTexture, mapScale.villageMapTexture })
                {
                    builtIn.width = builtIn.height = 2048;
                }
                mapScale.player2DControllerToken.tag = "backgroundCamera";
                mapScale.player2DControllerToken.GetComponent<BoxCollider>();
                mapScale.inAppmapScaleSlider.minValue = 0.5f;
                mapScale.inAppmapScaleSlider.maxValue = 2f;
                mapScale.inAppmapScaleSlider.value = 1f;
                mapScale.inAppmapScaleSlider.onValueChanged.AddListener(value => mapScale.onMapScaleSliderValueChange());
                mapScale.thirdPartyMapScaleSlider.onValueChanged.AddListener(value => mapScale.onMapScaleSliderValueChange());
                Transform conditions = UnityEngine.Object.FindObjectOfType<UIDndConditionController>().conditionsBar;
                foreach (string condition in new[] { "blinded", "charmed", "frightened", "poisoned", "prone", "stunned" })
                {
                    Add(condition).transform.SetParent(conditions, false);
                }
            });
        }
    }
}
