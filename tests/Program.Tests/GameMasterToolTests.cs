/*
 * These tests drive the host app by text commands through Start.Do, which sets a field or calls a
 * UI method, and read values back with "? " queries. The player's side is a Peer process joined to
 * the same room and polled through Shown. Served uploads bytes with an HTTP PUT to the network
 * server under a fresh path and returns an https link for the game to fetch. Loads that finish
 * later are awaited with PlayerLoop.RunUntil, whose result is asserted. Some tests build a new
 * Start from start.Data to check that what was saved comes back on the next start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using DorreRel;
using TeltaBex;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests
{
    // The game master's tools from the start: effects sent to the players, backgrounds, weather, music, custom links,
    // scene shortcuts, notes and 2D creatures.
    [Collection("PlayerLoop")]
    public class GameMasterToolTests : RoomTest
    {
        // A file on another web host, as the network stand-in fetches it: a PNG of a size, or any bytes.
        internal static string Served(string name, byte[] bytes = null)
        {
            // Guid format "N" gives 32 hex digits without hyphens, so every call gets its own
            // folder. Two uploads with the same name never share a link. The name stays the last
            // segment, which the music test relies on when it expects the loaded clip to be named
            // dungeon.mp3.
            string path = "cdn.example.com/" + Guid.NewGuid().ToString("N") + "/" + name;
            using var client = new HttpClient();
            // .Result blocks until the upload ends. EnsureSuccessStatusCode throws on a status
            // other than 2xx, so a failed upload fails here and not later as a load timeout. With
            // no bytes given, the body is a blank 640×480 PNG, which the background test checks by
            // width and aspect ratio.
            client.PutAsync(StubNetwork.Server + "/" + path, new ByteArrayContent(bytes ?? ImageSize.BlankPng(640, 480))).Result.EnsureSuccessStatusCode();
            // The link drops the server's own address and keeps only the path, so the game fetches
            // it as if from another host.
            return "https://" + path;
        }

        [Fact]
        public void EffectsReachAllPlayersOrOneAndItemsAndConditionsOnlyTheirTarget()
        {
            // Host(SignUp(...)) signs up, hosts a room and waits for its code. Join then starts
            // the player process and waits until the host lists two user ids.
            Start start = Host(SignUp(new Start("TeltaBex")));
            using Peer peer = Join();

            // The category is chosen first, so the apply below sends background, music and weather
            // together to the default target.
            start.Do("UIDndPlayerPanelController.onTapCategory(environments)");
            start.Do("UIDndPlayerPanelController.backgroundSelected = forest");
            start.Do("UIDndPlayerPanelController.musicSelected = tavern");
            start.Do("UIDndPlayerPanelController.weatherSelected = rain");
            start.Do("UIDndPlayerPanelController.onTapApply()");
            // Shown returns null after ten one-second tries, so Assert.NotNull is the actual check
            // that the peer shows the texture name.
            Assert.NotNull(Shown(peer, "UIDndBackgroundController.playerGreenScreenBackground.texture", "forestTexture"));
            Assert.NotNull(Shown(peer, "DndAudioController.ambienceAudSource.clip", "tavernAmbienceClip"));
            Assert.NotNull(Shown(peer, "UIDndWeatherController.greenScreenrainEffect.enabled", "True"));

            // The player's panel picks the one target; the conditions bar shows only the sent names.
            peer.Do("? UIDndConditionController.conditionsBar.Find(blinded).gameObject.activeSelf");
            peer.Do("? UIDndConditionController.conditionsBar.Find(poisoned).gameObject.activeSelf");
            // Child 0 of playersContainer is the one joined player's panel, since the host is not
            // listed there. Tapping it moves userIdSelected off "all" to that player.
            start.Do("DndNetworkController.playersContainer.GetChild(0).GetComponent(PlayerPanelSelection).onTapPlayerPanel()");
            Assert.NotEqual("all", start.Do("? UIDndPlayerPanelController.userIdSelected"));
            // The weather, item and condition applies below all go to the selected player, each
            // sent with its own category.
            start.Do("UIDndPlayerPanelController.weatherSelected = snow");
            start.Do("UIDndPlayerPanelController.onTapApply()");
            start.Do("UIDndPlayerPanelController.onTapCategory(items)");
            start.Do("UIDndPlayerPanelController.itemSelected = steel sword");
            start.Do("UIDndPlayerPanelController.onTapApply()");
            start.Do("UIDndPlayerPanelController.onTapCategory(conditions)");
            // Only blinded is added to the list. poisoned is never added, so the peer must show it
            // hidden and blinded shown.
            start.Do("UIDndPlayerPanelController.updateConditionsList(blinded, true)");
            start.Do("UIDndPlayerPanelController.onTapApply()");
            Assert.NotNull(Shown(peer, "UIDndWeatherController.currentWeather", "snow"));
            Assert.NotNull(Shown(peer, "UIDndItemController.itemObject.GetComponent(RawImage).texture", "steelSwordTexture"));
            Assert.NotNull(Shown(peer, "UIDndConditionController.conditionsBar.Find(poisoned).gameObject.activeSelf", "False"));
            Assert.NotNull(Shown(peer, "UIDndConditionController.conditionsBar.Find(blinded).gameObject.activeSelf", "True"));
            // A send aimed at one player changes only that player's side. The host keeps the rain
            // from the earlier send to everyone.
            Assert.Equal("rain", start.Do("? UIDndWeatherController.currentWeather"));
            // This reads the host's own controller directly in this process. Its item image was
            // never given a texture.
            Assert.Null(UIDndItemController.instance.itemObject.GetComponent<UnityEngine.UI.RawImage>().texture);

            // Clearing the conditions sends the empty list.
            start.Do("UIDndPlayerPanelController.onTapClearEffects()");
            // The peer shows blinded hidden again once the empty list arrives.
            Assert.NotNull(Shown(peer, "UIDndConditionController.conditionsBar.Find(blinded).gameObject.activeSelf", "False"));
        }

        [Fact]
        public void BackgroundsWeatherAndMusicTakeTheirNamesLinksAndClear()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            UIDndBackgroundController background = UIDndBackgroundController.instance;
            // A built-in name maps to a texture named after it with "Texture" added, for example
            // forest → forestTexture.
            start.Do("UIDndBackgroundController.changeSegmentedBackground(forest)");
            // The query answer starts with the texture's name, so only its first word is compared.
            Assert.Equal("forestTexture", start.Do("? UIDndBackgroundController.dmGreenScreenBackground.texture").Split(' ')[0]);
            // "3d crypt" switches the map to 3D and hides the flat background quad.
            start.Do("UIDndBackgroundController.changeSegmentedBackground(3d crypt)");
            Assert.True(MapController.instance.is3DMap);
            Assert.False(background.backgroundQuad.activeSelf);
            // "clear" turns off the whole background camera group.
            start.Do("UIDndBackgroundController.changeSegmentedBackground(clear)");
            Assert.False(background.backgroundCameraGroup.gameObject.activeSelf);
            start.Do("UIDndBackgroundController.changeSegmentedBackground(" + Served("castle.png") + ")");
            // The image loads asynchronously. texture?.width stays null until it arrives, and the
            // loop allows it five seconds.
            Assert.True(PlayerLoop.RunUntil(() => background.dmGreenScreenBackground.texture?.width == 640, 5));
            // The fitter takes the served image's ratio: 640 / 480 ≈ 1.333, compared to three
            // decimal places.
            Assert.Equal(640f / 480f, background.dmGreenScreenBackground.GetComponent<UnityEngine.UI.AspectRatioFitter>().aspectRatio, 3);

            start.Do("UIDndWeatherController.onSelectWeather(fog)");
            // Fog turns on both the green-screen effect and a separate sprite.
            Assert.True(UIDndWeatherController.instance.greenScreenFogEffect.enabled);
            Assert.True(UIDndWeatherController.instance.fogSprite.activeSelf);
            start.Do("UIDndWeatherController.onSelectWeather(snow)");
            // Choosing snow turns fog off, so only one weather effect is on at a time.
            Assert.False(UIDndWeatherController.instance.greenScreenFogEffect.enabled);
            Assert.True(UIDndWeatherController.instance.greenScreensnowEffect.enabled);
            // An empty name turns the current effect off.
            UIDndWeatherController.instance.onSelectWeather("");
            Assert.False(UIDndWeatherController.instance.greenScreensnowEffect.enabled);

            // The AudioSource is fetched once. The asserts below read whichever clip it holds at
            // that moment.
            AudioSource ambience = DndAudioController.instance.ambienceAudSource;
            // A built-in name loads its clip at once as name + "AmbienceClip", so no wait is
            // needed.
            start.Do("DndAudioController.setAmbienceMusic(swamp)");
            Assert.Equal("swampAmbienceClip", ambience.clip.name);
            // The body is 64 zero bytes. The loaded clip is expected to carry the link's file
            // name.
            start.Do("DndAudioController.setAmbienceMusic(" + Served("dungeon.mp3", new byte[64]) + ")");
            Assert.True(PlayerLoop.RunUntil(() => ambience.clip.name == "dungeon.mp3", 5));
            // A built-in name chosen after a loaded link replaces it immediately.
            start.Do("DndAudioController.setAmbienceMusic(swamp)");
            Assert.Equal("swampAmbienceClip", ambience.clip.name);
            // A link left before it has loaded does not replace the music chosen after it.
            DndAudioController.instance.setAmbienceMusic(Served("late.mp3", new byte[64]));
            DndAudioController.instance.setAmbienceMusic("tavern");
            // One second of running the game lets the earlier link's request finish, so a late
            // overwrite would show up in the assert below.
            start.Wait(1);
            Assert.Equal("tavernAmbienceClip", ambience.clip.name);
            // An empty name stops playback, not just the clip choice.
            DndAudioController.instance.setAmbienceMusic("");
            Assert.False(ambience.isPlaying);
        }

        [Fact]
        public void ACheckedCustomLinkIsAddedSavedAndComesBackOnTheNextStart()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            UIDungeonMasterController master = UIDungeonMasterController.instance;
            // The background link window opens with the argument background.
            start.Do("UIDungeonMasterController.showCustomWindow(background)");
            Assert.True(master.customBackgroundWindow.activeSelf);
            // This path was never uploaded, so fetching it fails.
            start.Do("UIDungeonMasterController.customBackgroundLinkInputField = https://cdn.example.com/missing.png");
            // The handler runs on the link already set in the field; the argument x is not what
            // gets checked. A failed fetch shows the invalid marker and leaves the add button
            // disabled.
            start.Do("UIDungeonMasterController.onCustomBackgroundLinkInputFieldValueChange(x)");
            Assert.True(PlayerLoop.RunUntil(() => master.invalidCustomBackgroundLink.activeSelf, 5));
            Assert.False(master.customBackgroundButton.interactable);

            string link = Served("tavern.png");
            start.Do("UIDungeonMasterController.customBackgroundLinkInputField = " + link);
            start.Do("UIDungeonMasterController.onCustomBackgroundLinkInputFieldValueChange(x)");
            // A link that loads enables the add button. The loop waits up to five seconds for
            // that.
            Assert.True(PlayerLoop.RunUntil(() => master.customBackgroundButton.interactable, 5));
            start.Do("UIDungeonMasterController.onTapEnterCustomLink(background)");
            // The entry appears once its picture has loaded.
            Assert.True(PlayerLoop.RunUntil(() => master.moreBackgroundContainer.childCount == 1, 5));
            // The served image is 640 pixels wide, but the listed picture's texture is 64 wide.
            Assert.Equal(64, master.moreBackgroundContainer.GetChild(0).GetComponent<MoreItemSelection>().imageTexture.texture.width);
            // An image link joins the game master's images with its picture and link.
            string image = Served("lamp.png");
            Transform images = UIDndImagesController.instance.dmImagesContainer;
            // The count taken before the add gives the new panel's index, since it is appended
            // last.
            int listed = images.childCount;
            start.Do("UIDungeonMasterController.customItemLinkInputField = " + image);
            start.Do("UIDungeonMasterController.onTapEnterCustomLink(image)");
            Assert.True(PlayerLoop.RunUntil(() => images.childCount == listed + 1, 5));
            // GetChild(listed) is that appended panel.
            CustomImagePanel imagePanel = images.GetChild(listed).GetComponent<CustomImagePanel>();
            // The tuple checks the stored link and the picture's width together. texture?.width is
            // an int? and equals 64 only when the texture is loaded.
            Assert.Equal((image, 64), (imagePanel.imageURL, imagePanel.imageTexture.texture?.width));
            // The PanelSelection sits on the entry's first child. Tapping it lights the player
            // panel's "more background" frame.
            start.Do("UIDungeonMasterController.moreBackgroundContainer.GetChild(0).GetChild(0).GetComponent(PanelSelection).onTapPanel()");
            Assert.True(UIDndPlayerPanelController.instance.moreBackgroundPanel.parent.GetComponent<UnityEngine.UI.RawImage>().enabled);

            // A new start with the same saved data goes straight in without signing up or hosting.
            // The saved link must be listed again.
            start = new Start("TeltaBex", start.Data);
            start.Wait(0.1f);
            // The new start has its own controller instance, so the reference is fetched again.
            master = UIDungeonMasterController.instance;
            // The saved link is listed in both the window list and the toolbar list.
            Assert.True(PlayerLoop.RunUntil(() => master.moreBackgroundContainer.childCount == 1 && master.moreBackgroundToolbarContainer.childCount == 1, 5));
            // The entry's effectName is the link itself.
            Assert.Equal(link, master.moreBackgroundContainer.GetChild(0).GetChild(0).GetComponent<PanelSelection>().effectName);
            // In toolbar mode the toolbar's "more" panel lights up.
            start.Do("UIDndLayoutController.onTapChangeToWindowMode(false)");
            start.Do("UIDungeonMasterController.moreBackgroundToolbarContainer.GetChild(0).GetChild(0).GetComponent(PanelSelection).onTapPanel()");
            Assert.True(UIDndPlayerPanelController.instance.moreToolbarBackgroundPanel.parent.GetComponent<UnityEngine.UI.RawImage>().enabled);
            // A GIF link is listed too.
            start.Do("UIDungeonMasterController.customToolbarBackgroundLinkInputField = " + Served("torch.gif", Convert.FromBase64String("R0lGODlhAwACAIAAAAAAAP///ywAAAAAAwACAAACAkQBADs=")));
            start.Do("UIDungeonMasterController.onTapEnterCustomLink(background)");
            // The background entry from the toolbar field goes into the same window list, which
            // grows from one to two.
            Assert.True(PlayerLoop.RunUntil(() => master.moreBackgroundContainer.childCount == 2, 5));
        }

        [Fact]
        public void AShortcutIsSavedListedAppliedAndListedWhenTheNextGameStarts()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndShortcutsController.showAddShortcutWindow(true)");
            start.Do("UIDndShortcutsController.nameInputField = Tavern Night");
            // The dropdown values 4, 2, 3 and 5 stand for forest, rain, steel sword and tavern, as
            // the assert on the saved shortcut shows.
            start.Do("UIDndShortcutsController.backgroundDropdown.value = 4");
            start.Do("UIDndShortcutsController.weatherDropdown.value = 2");
            start.Do("UIDndShortcutsController.itemDropdown.value = 3");
            start.Do("UIDndShortcutsController.musicDropdown.value = 5");
            // The name is stored in lower case, "tavern night".
            start.Do("UIDndShortcutsController.onTapAddShortcut()");
            // The same name in other letters is taken; saving an edit unchanged keeps its music.
            start.Do("UIDndShortcutsController.showAddShortcutWindow(true)");
            // "TAVERN NIGHT" matches the stored name regardless of case, so saving it adds nothing
            // and shortcutNames keeps one entry.
            start.Do("UIDndShortcutsController.nameInputField = TAVERN NIGHT");
            start.Do("UIDndShortcutsController.onTapAddShortcut()");
            Assert.Single(UIDndShortcutsController.instance.shortcutNames);
            // This opens the saved shortcut for editing. Saving it unchanged must keep all five
            // values, music included.
            start.Do("UIDndShortcutsController.shortcutsContainer.GetChild(0).GetComponent(Shortcut).onTapEditShortcut()");
            start.Do("UIDndShortcutsController.onTapAddShortcut()");
            // A tenth of a second lets the list rebuild before its first child is read.
            start.Wait(0.1f);
            Shortcut saved = UIDndShortcutsController.instance.shortcutsContainer.GetChild(0).GetComponent<Shortcut>();
            Assert.Equal(new[] { "tavern night", "forest", "rain", "steel sword", "tavern" }, new[] { saved.shortcutName, saved.background, saved.weather, saved.items, saved.music });
            // The numbered player panel carries the shortcut's lower-case name.
            Assert.Equal("tavern night", start.Do("? UIDndShortcutsController.playerShortcutContainer.GetChild(0).GetChild(0).GetComponent(PanelSelection).effectName"));

            // Tapping its numbered panel applies it to every player, the game master's own side hearing the echo.
            start.Do("UIDndShortcutsController.playerShortcutContainer.GetChild(0).GetChild(0).GetComponent(PanelSelection).onTapPanel()");
            // The background selection is set at once on the host. Weather and music arrive only
            // with the echo, hence the wait below.
            Assert.Equal("forest", start.Do("? UIDndPlayerPanelController.backgroundSelected"));
            Assert.True(PlayerLoop.RunUntil(() => UIDndWeatherController.instance.currentWeather == "rain" && DndAudioController.instance.currentAmbientClip == "tavern", 5));
            Assert.Equal("forestTexture", UIDndBackgroundController.instance.dmGreenScreenBackground.texture.name);

            // The only shortcut is deleted, and after the wait the list is empty.
            start.Do("UIDndShortcutsController.shortcutsContainer.GetChild(0).GetComponent(Shortcut).onTapDeleteShortcut()");
            start.Wait(0.1f);
            Assert.Equal(0, UIDndShortcutsController.instance.shortcutsContainer.childCount);
            start.Do("UIDndShortcutsController.showAddShortcutWindow(true)");
            start.Do("UIDndShortcutsController.nameInputField = Storm");
            // Only the weather is chosen; the other dropdowns keep their defaults.
            start.Do("UIDndShortcutsController.weatherDropdown.value = 2");
            start.Do("UIDndShortcutsController.onTapAddShortcut()");
            // The toolbar layout checks the name typed in its own field.
            start.Do("UIDndLayoutController.changeToWindowedMode(false)");
            // The toolbar must be showing before its name field is typed into.
            start.WaitFor("? UIDndLayoutController.dmToolbar", "True");
            // "STORM" is typed in the toolbar's field and matches the saved "storm", so it is
            // refused and one name remains.
            start.Do("UIDndShortcutsController.toolbarNameInputField = STORM");
            start.Do("UIDndShortcutsController.onTapAddShortcut()");
            start.Do("UIDndLayoutController.changeToWindowedMode(true)");
            Assert.Single(UIDndShortcutsController.instance.shortcutNames);

            // Dispose leaves the room and resets the network state before the next start.
            Dispose();
            // The new start reuses the saved data, signs up again and hosts. Only the Storm
            // shortcut comes back, because Tavern Night was deleted.
            start = Host(SignUp(new Start("TeltaBex", start.Data)));
            Assert.Equal("storm", start.Do("? UIDndShortcutsController.shortcutsContainer.GetChild(0).GetComponent(Shortcut).shortcutName"));
            Assert.Equal(1, UIDndShortcutsController.instance.playerShortcutContainer.childCount);
        }

        [Fact]
        public void NotesOfTheGameMasterAndOfAPlayerComeBackWhenTheirGameStarts()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndNotesController.showDMAddNotesWindow(true)");
            start.Do("UIDndNotesController.dmNotesTitleInputField = Villain");
            start.Do("UIDndNotesController.dmNotesDescriptionInputField = The innkeeper");
            // Saving closes the add window, which the assert after the wait checks.
            start.Do("UIDndNotesController.onTapSaveDMNote()");
            start.Wait(0.1f);
            Assert.False(UIDndNotesController.instance.dmAddNotesWindow.activeSelf);

            Dispose();
            // A new start from the same data, hosting again, lists the saved note first.
            start = Host(SignUp(new Start("TeltaBex", start.Data)));
            Note note = UIDndNotesController.instance.dmNotesContainer.GetChild(0).GetComponent<Note>();
            Assert.Equal(("Villain", "The innkeeper"), (note.title, note.description));

            Dispose();
            // A fresh start without saved data plays a room with no code as a player.
            start = SignUp(new Start("TeltaBex"));
            start.Do("UIDndGameController.onTapJoinEmptyRoom()");
            start.Do("UIDndNotesController.showPlayerAddNotesWindow(true)");
            start.Do("UIDndNotesController.playerTitleInputField = Loot");
            start.Do("UIDndNotesController.playerDescriptionInputField = 12 gold");
            start.Do("UIDndNotesController.onTapSavePlayerNote()");
            start.Wait(0.1f);

            // The restart from that data rejoins an empty room, where the player note must be
            // listed again.
            start = SignUp(new Start("TeltaBex", start.Data));
            start.Do("UIDndGameController.onTapJoinEmptyRoom()");
            start.Wait(0.1f);
            // Cast<Transform> enumerates the container's children. Assert.Single fails unless
            // there is exactly one, and returns it.
            note = Assert.Single(UIDndNotesController.instance.playerNotesContainer.Cast<Transform>()).GetComponent<Note>();
            Assert.Equal(("Loot", "12 gold"), (note.title, note.description));
        }

        [Fact]
        public void APastedCreatureLinkIsCheckedSavedAndListedAgain()
        {
            Start start = SignUp(new Start("TeltaBex"));
            UIDnd2DCreaturesController creatures = UIDnd2DCreaturesController.instance;
            string link = Served("goblin.png");
            start.Do("UIDnd2DCreaturesController.creatureLinkInputField = " + link);
            start.Do("UIDnd2DCreaturesController.onCreatureLinkInputFieldValueChange(x)");
            // The add button is enabled only after the link has been checked, and the preview
            // holds the loaded picture.
            Assert.True(PlayerLoop.RunUntil(() => creatures.addCreatureButton.enabled && creatures.previewImage.texture != null, 5));
            start.Do("UIDnd2DCreaturesController.onTapAdd2dCreature()");
            Assert.True(PlayerLoop.RunUntil(() => creatures.monster2DGrid.childCount == 1, 5));
            // Adding the same link a second time shows the "link exists" text.
            start.Do("UIDnd2DCreaturesController.onTapAdd2dCreature()");
            Assert.True(creatures.urlExistsText.activeSelf);

            // The creature list comes back in a restart from the saved data, without hosting.
            start = SignUp(new Start("TeltaBex", start.Data));
            creatures = UIDnd2DCreaturesController.instance;
            start.Do("UIDnd2DCreaturesController.showAdd2DCreatureWindow(true)");
            Assert.True(PlayerLoop.RunUntil(() => creatures.monster2DGrid.childCount == 1, 5));
            Assert.Equal(link, creatures.monster2DGrid.GetChild(0).GetComponent<Creature2DPanel>().creatureURL);
            // Opening the window again lists it anew and lets the old thumbnail go.
            Texture thumbnail = creatures.monster2DGrid.GetChild(0).GetComponent<Creature2DPanel>().imageTexture.texture;
            // Opening the window again rebuilds the list. The loop waits until the single panel
            // holds a new texture object.
            start.Do("UIDnd2DCreaturesController.showAdd2DCreatureWindow(true)");
            Assert.True(PlayerLoop.RunUntil(() => creatures.monster2DGrid.childCount == 1 && creatures.monster2DGrid.GetChild(0).GetComponent<Creature2DPanel>().imageTexture.texture != thumbnail, 5));
            // Unity's == treats a destroyed object as null, so this passes once the old thumbnail
            // has been destroyed. Assert.Null would test the C# reference instead, which is still
            // set.
            Assert.True(thumbnail == null);
        }
    }
}
