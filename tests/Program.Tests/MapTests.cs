/*
 * Drives the map end to end from a hosted room: each test hosts as game master, usually with a
 * joined player peer, sends command strings through Start.Do and checks both the host's live
 * objects and what the peer reports through Shown. MapTest holds the shared steps. Host signs up
 * and hosts, can switch to third-party video mode, then joins a player. SetMap selects a map,
 * applies it and waits until the host reports it. Screen, Mouse and Click turn map positions into
 * simulated mouse input, and Dispose lets go of the left button between tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorreRel;
using TeltaBex;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // A test of the map: the game master hosts, with a player who joins by the code, and the mouse is let go at
    // the end.
    public abstract class MapTest : RoomTest
    {
        /// <summary>
        /// The button is released before the base teardown so a test that stops mid-drag, for
        /// instance on a failed assertion, leaves no Mouse0 held for the next test in the
        /// collection.
        /// </summary>
        public override void Dispose()
        {
            Input.Release(KeyCode.Mouse0);
            base.Dispose();
        }

        // The game master hosts; with a player, the player joins by the code.
        protected static Start Host(out Peer peer, bool withPlayer = true, bool thirdParty = false)
        {
            // SignUp runs first and its result is handed to the base Host, so the user is signed
            // up before the room is hosted.
            Start start = Host(SignUp(new Start("TeltaBex")));
            // Third-party video mode is switched on before any player joins, so the player arrives
            // in a streamed room.
            if (thirdParty) start.Do("UIDndGameController.onTapThirdPartyVideoMode()");
            // An out parameter must be set on every path, including the early return when no
            // player is wanted; callers that then write using (peer) are fine with null, as C#
            // skips Dispose on a null resource.
            peer = null;
            if (!withPlayer) return start;
            peer = Join();
            return start;
        }

        protected static void SetMap(Start start, string map)
        {
            // The map name is spliced into the command unquoted; the crypt test passes an empty
            // name to leave the 3D map.
            start.Do("UIDndPlayerPanelController.mapSelected = " + map);
            start.Do("UIDndPlayerPanelController.applyEnvironmentsToAll()");
            // WaitFor holds until the host reports the chosen map, and the extra tenth of a second
            // follows before callers read positions or the camera.
            start.WaitFor("? UIDndMapController._currentMap", map);
            start.Wait(0.1f);
        }

        // Where the map camera shows a point of the map.
        protected static Vector3 Screen(Vector3 world) => MapController.instance.mapCamera.WorldToScreenPoint(world);

        /// <summary>
        /// Coordinates use the invariant culture so a decimal comma cannot split the tuple; right
        /// shifts only x, in screen pixels, so at.x 300 with right 200 gives (500,y,0), and z is
        /// always sent as 0.
        /// </summary>
        protected static void Mouse(Start start, Vector3 at, float right = 0) => start.Do("Input.mousePosition = (" + (at.x + right).ToString(CultureInfo.InvariantCulture) + "," + at.y.ToString(CultureInfo.InvariantCulture) + ",0)");

        // A click there: the mouse goes there, then the left button goes down and comes up.
        protected static void Click(Start start, Vector3 at, float right = 0)
        {
            Mouse(start, at, right);
            // The waits let a frame pass with the new position before the button, and another
            // after it, before the caller goes on.
            start.Wait(0.05f);
            start.Do("key Mouse0");
            start.Wait(0.1f);
        }
    }

    // The map from the start: the game master sets it, places, moves, turns, scales and deletes tokens, measures, scales
    // the map, runs the combat tracker, shows conditions and items and drives the fog; the player's side mirrors it.
    [Collection("PlayerLoop")]
    public class MapTests : MapTest
    {
        /// <summary>
        /// Map and Combat prefix command strings; Combat + "[1]" addresses the second row of the
        /// combat tracker's container.
        /// </summary>
        const string Map = "MapController.";
        const string Combat = "UIDndCombatController.combatPlayersContainer";

        /// <summary>
        /// Setting "3d crypt" turns the 3D flags on for both sides, then an empty map turns them
        /// off for both, so the empty selection must reach the player too.
        /// </summary>
        [Fact]
        public void TheGameMastersMapReachesThePlayerAndNoneClearsIt()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                SetMap(start, "3d crypt");
                Assert.Equal("True", start.Do("? MapController.is3DMap"));
                // Each Shown call must give a non-null result confirming the peer reports the
                // given text; Assert.NotNull makes a missing confirmation fail the test.
                Assert.NotNull(Shown(peer, "UIDndMapController._currentMap", "3d crypt"));
                Assert.NotNull(Shown(peer, "UIDndMapController.crypt3D", "True"));

                SetMap(start, "");
                Assert.Equal("False", start.Do("? MapController.is3DMap"));
                Assert.NotNull(Shown(peer, "MapController.is3DMap", "False"));
                Assert.NotNull(Shown(peer, "UIDndMapController.crypt3D", "False"));
            }
        }

        /// <summary>
        /// Traces one goblin token: two clicks place it facing right, a drag moves it, Ctrl with
        /// the wheel turns it, the save under _mapdungeon keeps its id, leaving the map and coming
        /// back restores it, and its right-click menu deletes it on both sides.
        /// </summary>
        [Fact]
        public void ACreaturePlacedMovedTurnedAndDeletedReachesThePlayerAndComesBackWithItsMap()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                SetMap(start, "dungeon");
                start.Do(Map + "addCreatureURLToken(goblin)");
                start.Wait(0.1f);
                // Map point (4.5, 0, -2) becomes the screen point for both placing clicks; the
                // second, 200 pixels right, gives the facing that the rotation check of Euler(90,
                // 90, 0) within one degree expects.
                Vector3 center = Screen(new Vector3(4.5f, 0, -2));
                Click(start, center);
                Click(start, center, 200);
                GameObject token = MapController.instance.currentMapTokensContainer.GetComponentInChildren<MapCreatureToken>().gameObject;
                string id = token.GetComponent<MapCreatureToken>().creatureID;
                Assert.True(Quaternion.Angle(Quaternion.Euler(90, 90, 0), token.transform.rotation) < 1);
                Assert.NotNull(Shown(peer, "MapController.currentMapTokensContainer.childCount", "1"));

                // A drag moves it, Ctrl and the wheel turn it; the player places a new creature only after a second.
                start.Wait(1);
                // The drag starts at the token's own screen point and ends 200 pixels right, so
                // its x must grow from the placed 4.5 to beyond 5.
                Vector3 at = Screen(token.transform.position);
                Mouse(start, at);
                start.Do("Input.Hold(Mouse0)");
                start.Wait(0.1f);
                Mouse(start, at, 200);
                start.Wait(0.1f);
                start.Do("Input.Release(Mouse0)");
                start.Wait(0.1f);
                Assert.True(token.transform.position.x > 5);
                Quaternion turned = token.transform.rotation;
                // Control is held while one wheel step is applied, and the token must end 40
                // degrees from its rotation before the turn, within one degree.
                start.Do("Input.Hold(LeftControl)");
                start.Do("Input.SetAxis(Mouse ScrollWheel, 1)");
                start.Wait(0.05f);
                start.Do("Input.Release(LeftControl)");
                start.Wait(0.2f);
                Assert.Equal(40f, Quaternion.Angle(turned, token.transform.rotation), 1);
                // The host's local x, formatted with at most two decimals (5.374 gives "5.37"), is
                // the text the peer must report for its token.
                Assert.NotNull(Shown(peer, "MapController.currentMapTokensContainer.GetComponentInChildren(MapCreatureToken).transform.localPosition.x", token.transform.localPosition.x.ToString("0.##", CultureInfo.InvariantCulture)));
                // Single() fails unless exactly one creature id is saved for the dungeon, so
                // placing and moving must not add a second entry.
                var saved = ES3.Load<SavedCreature.Creature>("_mapdungeon");
                Assert.Equal(id, saved.CreatureIDs.Single());

                // The map comes back with it; after a click on the map, a right click opens its menu, whose delete removes it
                // on both sides.
                SetMap(start, "park");
                // The token found after the round trip is a new object, so it is looked up again
                // and must carry the saved id.
                SetMap(start, "dungeon");
                start.Wait(0.2f);
                token = MapController.instance.currentMapTokensContainer.GetComponentInChildren<MapCreatureToken>().gameObject;
                Assert.Equal(id, token.GetComponent<MapCreatureToken>().creatureID);
                // The offset 300 pixels left of the placement point keeps this click off the
                // token, which has moved right.
                Click(start, center, -300);
                Mouse(start, Screen(token.transform.position));
                start.Do("key Mouse1");
                start.Wait(0.1f);
                // The right-click canvas must be shown before its delete is called; afterwards the
                // reloaded save must hold an empty id list and the peer no tokens.
                Assert.Equal("True", start.Do("? MapController.tokenRightClickCanvas"));
                start.Do(Map + "onTapDeleteCreature()");
                start.Wait(0.2f);
                Assert.Empty(ES3.Load<SavedCreature.Creature>("_mapdungeon").CreatureIDs);
                Assert.NotNull(Shown(peer, "MapController.currentMapTokensContainer.childCount", "0"));
            }
        }

        /// <summary>
        /// Q starts measuring at the first mouse point; ten map units along z later the label reads
        /// "32ft (32ft)", compared whole, and Escape must end the follow mode and clear every
        /// waypoint.
        /// </summary>
        [Fact]
        public void QAddsAPointTheLabelShowsFeetAndEscapeClears()
        {
            // No player is needed here, so the out peer is discarded and nothing is disposed.
            Start start = Host(out _, false);
            SetMap(start, "dungeon");
            Mouse(start, Screen(new Vector3(4.5f, 0, -2)));
            start.Do("key Q");
            start.Wait(0.1f);
            Mouse(start, Screen(new Vector3(4.5f, 0, 8)));
            start.Wait(0.1f);
            Assert.Equal("32ft (32ft)", start.Do("? MapController.followMouseText"));
            start.Do("key Escape");
            start.Wait(0.1f);
            Assert.Equal("False", start.Do("? MapController.followMouse"));
            Assert.Equal(0, MapController.instance.wayPointContainer.childCount);
        }

        /// <summary>
        /// Rows are built in order: an unnamed NPC, a Goblin, then a duplicate of row 1 that must
        /// copy its initiative of 12, giving three rows.
        /// </summary>
        [Fact]
        public void TheCombatTrackerAddsDuplicatesSortsAndResets()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                start.Do("UIDndCombatController.showAddNPCWindow(true)");
                // With the name field untouched this add still yields a row, so an empty NPC name
                // is accepted.
                start.Do("UIDndCombatController.onTapAddNpc()");
                Assert.Equal(1, UIDndCombatController.instance.combatPlayersContainer.childCount);
                start.Do("UIDndCombatController.npcNameInputField = Goblin");
                start.Do("UIDndCombatController.onTapAddNpc()");
                start.Do(Combat + "[1].GetComponent(CombatPlayer).initiativeInputField = 12");
                start.Do(Combat + "[1].GetComponent(CombatPlayer).onTapDuplicateCombatNPC()");
                start.Wait(0.1f);
                Assert.Equal(3, UIDndCombatController.instance.combatPlayersContainer.childCount);
                Assert.Equal("12", start.Do("? " + Combat + "[1].GetComponent(CombatPlayer).initiativeInputField"));

                // Typed initiative sorts highest first; a rolled one comes from the player; reset sets 0.
                start.Do(Combat + "[1].GetComponent(CombatPlayer).initiativeInputField = 15");
                // The typed value re-sorts only once onInitValueChange runs, and 15 then puts the
                // Goblin row first.
                start.Do(Combat + "[1].GetComponent(CombatPlayer).onInitValueChange(0)");
                Assert.Equal("Goblin", start.Do("? " + Combat + "[0].GetComponent(CombatPlayer).combatNameInputField"));
                // The peer rolls 18 and sends 14, 9 and 12; the host's row for that player must
                // show 14 as AC and 9 as HP.
                peer.Do("DndNetworkController.sendInitiative(roll, 18, \"\")");
                peer.Do("DndNetworkController.sendACandHP(14, 9, 12)");
                // Single requires exactly one row with a non-empty user id, the joined player's,
                // since NPC rows have none.
                CombatPlayer player = UIDndCombatController.instance.combatPlayersContainer.GetComponentsInChildren<CombatPlayer>().Single(row => row.userId != "");
                // RunUntil runs frames, with a limit of 10, until both fields show the sent
                // values.
                Assert.True(PlayerLoop.RunUntil(() => player.initiativeInputField.text == "18" && player.hpInputField.text == "9", 10));
                Assert.Equal("14", player.acText.text);
                player.onInitValueChange(0);
                // At 18 the player outranks the 15, so re-sorting moves its row to sibling index
                // 0.
                Assert.Equal(0, player.transform.GetSiblingIndex());
                start.Do("UIDndCombatController.onTapResetInit()");
                // After reset, row 0 must read an initiative of 0.
                Assert.Equal("0", start.Do("? " + Combat + "[0].GetComponent(CombatPlayer).initiative"));
            }
        }

        /// <summary>
        /// Three Goblin rows, the original and two duplicates: a note written while row 1's
        /// description is open must land on row 1 alone, and duplicates start with none.
        /// </summary>
        [Fact]
        public void NotesBelongToTheirEntryAndItsWideTwinAndEachDuplicateKeepsItsOwn()
        {
            Start start = Host(out _, false);
            start.Do("UIDndCombatController.npcNameInputField = Goblin");
            start.Do("UIDndCombatController.onTapAddNpc()");
            start.Do(Combat + "[0].GetComponent(CombatPlayer).onTapDuplicateCombatNPC()");
            start.Do(Combat + "[0].GetComponent(CombatPlayer).onTapDuplicateCombatNPC()");
            start.Do(Combat + "[1].GetComponent(CombatPlayer).showCombatDescription()");
            start.Do("UIDndCombatController.combatDescriptionText = hides");
            start.Do("UIDndCombatController.hideCombatDescription()");
            Assert.Equal("", start.Do("? " + Combat + "[0].GetComponent(CombatPlayer).combatDescription"));
            Assert.Equal("hides", start.Do("? " + Combat + "[1].GetComponent(CombatPlayer).combatDescription"));
            Assert.Equal("", start.Do("? " + Combat + "[2].GetComponent(CombatPlayer).combatDescription"));

            // Row 2's note must appear on the first entry of the toolbar container while row 1
            // keeps its own note.
            start.Do(Combat + "[2].GetComponent(CombatPlayer).showCombatDescription()");
            start.Do("UIDndCombatController.combatDescriptionText = sleeps");
            start.Do("UIDndCombatController.hideCombatDescription()");
            Assert.Equal("sleeps", start.Do("? UIDndCombatController.combatToolbarPlayersContainer[0].GetComponent(CombatPlayer).combatDescription"));
            Assert.Equal("hides", start.Do("? " + Combat + "[1].GetComponent(CombatPlayer).combatDescription"));
        }

        /// <summary>
        /// One send each for a condition, an item, the map scale, the fog bytes, the fog toggle and
        /// the fog radius; all are then checked on the peer, and the fog reset last.
        /// </summary>
        [Fact]
        public void ConditionsItemsMapScaleAndFogReachThePlayer()
        {
            Start start = Host(out Peer peer);
            using (peer)
            {
                SetMap(start, "dungeon");
                // The dungeon quad must start at 30 by 30, compared as the text a Vector3 prints
                // with two decimals.
                Assert.Equal("(30.00, 30.00, 1.00)", start.Do("? UIDndMapController.map2DQuad.transform.localScale"));
                // The condition is sent through the network controller in code rather than as a
                // command; the peer must show poisoned and must not show prone.
                DndNetworkController.instance.sendEventCondition("", new[] { "poisoned" });
                start.Do("DndNetworkController.sendEventShowItem(\"\", potion)");
                start.Do("UIDndMapController.inAppmapScaleSlider = 1.5");
                start.Do("UIDndMapController.onExitMapScaleSlider()");
                FoW.FogOfWarTeam fog = FogOfWarController.instance.fogOfWarTeam;
                // Every fog byte is set to 0 with an array the length of the current buffer; the
                // peer must then read byte 0 as 0, and 255 after the reset.
                fog.SetFogBytes(Enumerable.Repeat((byte)0, fog.GetFogBytes().Length).ToArray());
                start.Do("FogOfWarController.sendFogOfWarInfo()");
                // Turning fog off must hide the peer's fog quad, and radius 4 must reach the
                // peer's call settings.
                start.Do("FogOfWarController.onToggleFogOfWar(false)");
                start.Do("FogOfWarController.onChangeFogOfWarRadius(4)");

                Assert.NotNull(Shown(peer, "UIDndConditionController.conditionsBar.Find(poisoned)", "True"));
                Assert.NotNull(Shown(peer, "UIDndConditionController.conditionsBar.Find(prone)", "False"));
                Assert.NotNull(Shown(peer, "UIDndItemController.itemObject.GetComponent(RawImage).texture.name", "potionTexture"));
                Assert.NotNull(Shown(peer, "UIDndMapController.map2DQuadParent.transform.localScale.x", "1.5"));
                Assert.NotNull(Shown(peer, "FogOfWarController.fogOfWarTeam.GetFogBytes()[0]", "0"));
                Assert.NotNull(Shown(peer, "FogOfWarController.fogOfWarQuad", "False"));
                Assert.NotNull(Shown(peer, "VirtualConferenceCall.fogOfWarRadius", "4"));
                start.Do("FogOfWarController.onTapResetFogOfWar()");
                Assert.NotNull(Shown(peer, "FogOfWarController.fogOfWarTeam.GetFogBytes()[0]", "255"));
            }
        }

        // In a streamed room the slider scales the map itself, and the player's map is scaled alike.
        [Fact]
        public void InAStreamedRoomTheMapScaleReachesThePlayerAsTheSliderScalesTheMap()
        {
            // The same steps as Host with thirdParty, written out so the peer is declared in the
            // using.
            Start start = Host(SignUp(new Start("TeltaBex")), thirdParty: true);
            using (Peer peer = Join())
            {
                // The map is a served image file rather than a built-in name; its scale slider
                // must become active on both sides.
                SetMap(start, GameMasterToolTests.Served("cave.png"));
                Assert.True(PlayerLoop.RunUntil(() => UIDndMapController.instance.thirdPartyMapScaleSlider.gameObject.activeSelf, 5));
                Assert.NotNull(Shown(peer, "UIDndMapController.thirdPartyMapScaleSlider.gameObject.activeSelf", "True"));
                start.Do("UIDndMapController.thirdPartyMapScaleSlider = 0.75");
                start.Do("UIDndMapController.onExitMapScaleSlider()");
                // A slider value of 0.75 must leave the quad's z scale at 1.50, and the peer must
                // report exactly the host's text.
                string scaled = start.Do("? UIDndMapController.map2DQuad.transform.localScale");
                Assert.EndsWith("1.50)", scaled);
                Assert.NotNull(Shown(peer, "UIDndMapController.map2DQuad.transform.localScale", scaled));
            }
        }
    }
}
