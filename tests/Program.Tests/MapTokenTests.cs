/*
 * Covers the remaining token flows through mouse input, on the host and in one test on the peer:
 * corner-handle scaling, 3D placement, moving player tokens, the spawn point, choosing an uploaded
 * map and zooming and panning the camera. Drag and Place build on MapTest's Mouse and Click and
 * take map points, not screen points. Ask parses a vector the peer prints and Text formats one for
 * a peer command, so that a drag can be aimed through the peer's own camera.
 */
using System;
using System.Globalization;
using System.Linq;
using DorreRel;
using ScaleTool;
using TeltaBex;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The rest of the map's tokens from the start: the game master scales a creature with the corner handles, places a
    // 3D creature, moves a player's token and sets the spawn point; the players get them.
    [Collection("PlayerLoop")]
    public class MapTokenTests : MapTest
    {
        /// <summary>
        /// Holds Mouse0 at the first point, moves to the second and releases, with a pause between
        /// steps and a longer one at the end before the caller asserts.
        /// </summary>
        static void Drag(Start start, Vector3 from, Vector3 to)
        {
            Mouse(start, Screen(from));
            start.Wait(0.05f);
            start.Do("Input.Hold(Mouse0)");
            start.Wait(0.1f);
            Mouse(start, Screen(to));
            start.Wait(0.1f);
            start.Do("Input.Release(Mouse0)");
            start.Wait(0.2f);
        }

        // Placed with the two clicks: the first where it stands, the second to its right, where it looks.
        static MapCreatureToken Place(Start start, string command, Vector3 where)
        {
            // command is appended to "MapController.", so callers pass just the call, such as
            // "addCreatureURLToken(goblin)".
            start.Do("MapController." + command);
            start.Wait(0.1f);
            Click(start, Screen(where));
            Click(start, Screen(where) + new Vector3(200, 0, 0));
            // Last() returns the final token in hierarchy order, which the tests take as the one
            // just placed.
            return MapController.instance.currentMapTokensContainer.GetComponentsInChildren<MapCreatureToken>().Last();
        }

        [Fact]
        public void ACreatureScaledWithACornerHandleReachesThePlayerAndIsSaved()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                SetMap(start, "dungeon");
                MapCreatureToken token = Place(start, "addCreatureURLToken(goblin)", new Vector3(4.5f, 0, -2));
                // The pause comes before the selecting click, which must bring up the corner
                // handles.
                start.Wait(1);
                Click(start, Screen(token.transform.position));
                Corner corner = CornerController.instance.topRightCorner;
                Assert.True(corner.gameObject.activeInHierarchy);
                // The handle goes twice as far from the token's centre; the opposite corner stays: 6 units wide where it was 4.
                Vector3 from = corner.transform.position, to = token.transform.position + (from - token.transform.position) * 2;
                Drag(start, from, to);
                float scale = token.transform.localScale.x;
                // Six units wide where it was four gives 1.5 to two decimals, and the saved x
                // scale must match it.
                Assert.Equal(1.5f, scale, 2);
                Assert.Equal(scale, ES3.Load<SavedCreature.Creature>("_mapdungeon").CreatureScales.Single().x, 2);
                // Only the start of the peer's text is compared: an opening bracket, the host
                // scale times 1.55 to two decimals, and a comma.
                Assert.NotNull(Shown(peer, "MapController.currentMapTokensContainer.GetComponentInChildren(MapCreatureToken).transform.localScale", "(" + (scale * 1.55f).ToString("0.00", CultureInfo.InvariantCulture) + ","));
            }
        }

        [Fact]
        public void A3DCreaturePlacedWithTwoClicksReachesThePlayerAndIsSaved()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                SetMap(start, "3d crypt");
                // The creature is placed two units right of the point under the map camera, and
                // its x must match that within one decimal.
                Vector3 below = MapController.instance.mapCamera.transform.position;
                MapCreatureToken token = Place(start, "onTapAdd3DCreature(goblin)", new Vector3(below.x + 2, 0, below.z));
                Assert.Equal("goblin", token.creatureName);
                Assert.True(token.is3DCreature);
                Assert.Equal(below.x + 2, token.transform.position.x, 1);
                // isPlacingCreature must be false once the second click finishes placement.
                Assert.False(MapController.instance.isPlacingCreature);
                // The save key is "_map" followed by the map name, space included.
                var saved = ES3.Load<SavedCreature.Creature>("_map3d crypt");
                Assert.Equal(token.creatureID, saved.CreatureIDs.Single());
                Assert.Equal("goblin", saved.CreatureNames.Single());
                Assert.NotNull(Shown(peer, "MapController.currentMapTokensContainer.GetComponentInChildren(MapCreatureToken).creatureID", token.creatureID));
            }
        }

        // Player tokens are made only when the game is streamed to a third-party app.
        [Fact]
        public void TheGameMasterMovesAPlayersTokenThePlayersViewFollowsAndSetsTheSpawnPoint()
        {
            Start start = Host(out Peer peer, thirdParty: true);
            using (peer)
            {
                SetMap(start, "dungeon");
                // The token with a non-empty user id must belong to the joined player, the single
                // id in userIds other than the host's own.
                MapPlayerToken token = MapController.instance.currentMapTokensContainer.GetComponentsInChildren<MapPlayerToken>().Single(player => player.userId != "");
                Assert.Equal(DndNetworkController.instance.userIds.Single(id => id != Globals.user.userId), token.userId);
                // It is picked on its top, near the far edge, where no corner handle of the scaler shown on it lies.
                Vector3 grip = token.transform.position + new Vector3(0, 0.5f, 0.45f);
                Drag(start, grip, grip + new Vector3(3, 0, 0));
                // The check that x exceeds -3 is loose; the exact moved x to two decimals is what
                // the peer's token position must begin with.
                Assert.True(token.transform.localPosition.x > -3);
                string moved = token.transform.localPosition.x.ToString("0.00", CultureInfo.InvariantCulture);
                Assert.NotNull(Shown(peer, "UIDndMapController.player2DControllerToken.transform.localPosition", "(" + moved + ", "));
                // A player's token is no creature of the map's.
                Assert.Empty(ES3.Load<SavedCreature.Creature>("_mapdungeon").CreatureIDs);

                // The spawn point follows the mouse and is set where the button comes up.
                start.Do("MapController.onTapSpawnPointButton()");
                start.Wait(0.1f);
                // The click is at map point (-10, 0, 10); placing mode must end and the spawn
                // point must sit there to whole units.
                Click(start, Screen(new Vector3(-10, 0, 10)));
                Assert.False(MapController.instance.isPlacingSpawnPoint);
                Assert.Equal(-10, MapController.instance.playersSpawnPoint.position.x, 0);
                Assert.Equal(10, MapController.instance.playersSpawnPoint.position.z, 0);
            }
        }

        // What the peer's screen shows for a vector query: "(x, y, z)".
        static Vector3 Ask(Peer peer, string query)
        {
            peer.Do("? " + query);
            // The reply line is taken to start with "= (": Substring(2) drops "= ", the brackets
            // are trimmed and the parts parsed invariantly, so "= (1.5, 0, -2)" gives (1.5, 0,
            // -2).
            float[] v = peer.WaitForLine("= (", 5).Substring(2).Trim('(', ')').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        /// <summary>
        /// x, y and z are printed invariantly at full precision with no spaces, for splicing into
        /// peer commands.
        /// </summary>
        static string Text(Vector3 v) => "(" + v.x.ToString(CultureInfo.InvariantCulture) + "," + v.y.ToString(CultureInfo.InvariantCulture) + "," + v.z.ToString(CultureInfo.InvariantCulture) + ")";

        /// <summary>
        /// Screen points come from the peer's own map camera, so the drag is aimed in the peer's
        /// view; the host's token must then follow the three-unit move.
        /// </summary>
        [Fact]
        public void APlayerDragsTheirOwnTokenOrViewAndTheGameMasterSeesItMove()
        {
            Start start = Host(out Peer peer, thirdParty: true);
            using (peer)
            {
                // On a 2D map the player drags their own token, on a 3D map the background camera group of their view.
                foreach (string map in new[] { "dungeon", "3d crypt" })
                {
                    SetMap(start, map);
                    Assert.NotNull(Shown(peer, "UIDndMapController._currentMap", map));
                    // On the 3D map the drag starts at the centre of the camera group's box
                    // collider.
                    Vector3 from = Ask(peer, map == "dungeon" ? "UIDndMapController.player2DControllerToken.transform.position" : "MapController.backgroundCameraGroup.GetComponent(BoxCollider).bounds.center");
                    Vector3 at = Ask(peer, "MapController.mapCamera.WorldToScreenPoint(" + Text(from) + ")");
                    Vector3 to = Ask(peer, "MapController.mapCamera.WorldToScreenPoint(" + Text(from + new Vector3(3, 0, 0)) + ")");
                    foreach (string command in new[] { "Input.mousePosition = " + Text(at), "wait 0.1", "Input.Hold(Mouse0)", "wait 0.1",
                        "Input.mousePosition = " + Text(to), "wait 0.2", "Input.Release(Mouse0)", "wait 0.2" }) peer.Do(command);
                    MapPlayerToken token = MapController.instance.currentMapTokensContainer.GetComponentsInChildren<MapPlayerToken>().Single(player => player.userId != "");
                    // The host's token must reach from.x + 3 within 0.1, with a limit of 10; on
                    // failure the message gives the map and the actual position.
                    Assert.True(PlayerLoop.RunUntil(() => Mathf.Abs(token.transform.localPosition.x - (from.x + 3)) < 0.1f, 10), map + " at " + token.transform.localPosition);
                }
            }
        }

        [Fact]
        public void AnUploadedMapIsListedAndSettingItReachesThePlayer()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                // A fresh temporary directory holds the image under the name cave.png.
                string file = System.IO.Path.Combine(System.IO.Directory.CreateTempSubdirectory("map").FullName, "cave.png");
                System.IO.File.WriteAllBytes(file, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAEElEQVR4nGP4z8AARwzIHABvqgf5gNwAKAAAAABJRU5ErkJggg=="));
                start.Do("UIDndMapController.showUploadCustomMapWindow(true)");
                // As in the ring menu tests, answer then openFile picks the file, and clicking the
                // upload button sends it; one panel must then appear in the custom map container.
                start.Do("answer " + file);
                start.Do("UploadManager.openFile()");
                start.Do("click UploadManager.uploadMediaButton");
                Assert.True(PlayerLoop.RunUntil(() => UIDndMapController.instance.customMapContainer.childCount == 1, 5));
                start.Do("UIDndMapController.showSelectCustomMapWindow(true)");
                // The select window must finish loading before its panel is read.
                Assert.Equal("False", start.WaitFor("? UploadManager.moreWindowLoadingSelectCustomMedia", "False"));
                start.Wait(0.1f);
                // The panel component sits one level down, in the first child of the container's
                // first child.
                PanelSelection panel = UIDndMapController.instance.customMapContainer.GetChild(0).GetChild(0).GetComponent<PanelSelection>();
                Assert.EndsWith(".png", panel.effectName);
                panel.onTapPanel();
                start.Do("UIDndPlayerPanelController.applyEnvironmentsToAll()");
                // Tapping the panel and applying must make the host report the panel's effect
                // name, which ends in .png, and the peer must report the same.
                Assert.Equal(panel.effectName, start.WaitFor("? UIDndMapController._currentMap", panel.effectName));
                Assert.NotNull(Shown(peer, "UIDndMapController._currentMap", panel.effectName));
            }
        }

        [Fact]
        public void TheWheelZoomsTheMapCameraAndADragPansIt()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                SetMap(start, "dungeon");
                Transform camera = MapController.instance.mapCamera.transform;
                Vector3 before = camera.position;
                Mouse(start, Screen(new Vector3(before.x, 0, before.z)));
                // One wheel step of 0.1 with the pointer over the camera's ground point must lower
                // the camera by more than 1 and less than 5 units.
                start.Do("Input.SetAxis(Mouse ScrollWheel, 0.1)");
                start.Wait(0.1f);
                Assert.True(camera.position.y < before.y - 1 && camera.position.y > before.y - 5, "at " + camera.position);
                Vector3 zoomed = camera.position;
                // Dragging the ground two units right moves the camera two units left at the same
                // height, so the ground follows the pointer.
                Drag(start, new Vector3(zoomed.x, 0, zoomed.z), new Vector3(zoomed.x + 2, 0, zoomed.z));
                Assert.Equal(zoomed.x - 2, camera.position.x, 1);
                Assert.Equal(zoomed.y, camera.position.y, 1);
            }
        }
    }
}
