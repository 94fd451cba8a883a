/*
 * Tests the room's video call and the camera features around it by hosting a room, sometimes with
 * a player in its own process, and reading tiles, controllers and PlayerPrefs. Host waits for the
 * host's own tile; Join waits until the call has one connection and a remote tile carries a user
 * id, then returns that id for lookups through Tile. Commands sent to a peer run in the other
 * process, so their effects on the host are polled with RunUntil rather than read at once. Two
 * tests skip hosting and only load the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorreRel;
using TeltaBex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    // The room's video call and what rides on it (tiles, green screen, devices), the camera toggles, face tracking,
    // the avatar, streaming to the virtual webcam and the toolbar window, from the start.
    [Collection("PlayerLoop")]
    public class VideoTests : RoomTest
    {
        static Start Host()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            // The self tile can appear some frames after hosting, so the wait gives it up to ten
            // seconds.
            Assert.True(PlayerLoop.RunUntil(() => GreenScreenPlayerController.instance.selfVideo != null, 10));
            return start;
        }

        // A player's side in its own process, in the room and in its call; gives the player's user id.
        static Peer Join(out string playerId)
        {
            Peer peer = Join();
            // Up to 30 seconds allows for the peer process to start and join; a remote tile can
            // exist before its user id is filled, so the id must be non-empty too.
            Assert.True(PlayerLoop.RunUntil(() => VirtualConferenceCall.instance.ConnectionCount == 1 && Tiles().Any(t => !t.isSelf && t.videoUserId != ""), 30));
            // Single throws if more than one remote tile exists, which keeps these tests to
            // exactly one player.
            playerId = Tiles().Single(t => !t.isSelf).videoUserId;
            return peer;
        }

        static VideoProperty[] Tiles() => VirtualConferenceCall.instance.uVideoLayout.GetComponentsInChildren<VideoProperty>();

        /// <summary>
        /// Throws unless exactly one tile carries the id.
        /// </summary>
        static VideoProperty Tile(string userId) => Tiles().Single(t => t.videoUserId == userId);

        [Fact]
        public void EachPeerGetsATileWithItsNameHpDiceNameToggleAndGreenScreenPlacement()
        {
            Start start = Host();
            using Peer peer = Join(out string playerId);
            Assert.Equal(2, Tiles().Length);
            Assert.Equal("Gandalf(DM)", Tile(Globals.user.userId).characterNameText.text);
            // The player's name reaches the host some time after the tile appears, so it is
            // polled.
            Assert.True(PlayerLoop.RunUntil(() => Tile(playerId).characterNameText.text == "Player", 5));

            // The second and third arguments show as current and maximum HP, which gives "HP:
            // 9/15" below.
            peer.Do("DndNetworkController.sendACandHP(14, 9, 15)");
            peer.Do("DndNetworkController.sendUserDiceMessage(rolled 17, d20:17)");
            // The toggle is set before the tap handler runs, since the handler reads the toggle's
            // value.
            peer.Do("UIDndCameraController.enablePlayerNameToggle = false");
            peer.Do("UIDndCameraController.onTapEnablePlayerNameToggle()");
            peer.Do("GreenScreenPlayerController.playerGreenScreenScaleSlider = 2");
            peer.Do("GreenScreenPlayerController.onAdjustGreenScreenScaleSlider()");
            peer.Do("GreenScreenPlayerController.playerGreenScreenSpinSlider = 45");
            peer.Do("GreenScreenPlayerController.onAdjustGreenScreenSpinSlider()");
            peer.Do("GreenScreenPlayerController.playerGreenScreenFadeSlider = 0.5");
            peer.Do("GreenScreenPlayerController.onAdjustGreenScreenFadeSlider()");
            peer.Do("GreenScreenPlayerController.onReleaseDrag()");
            VideoProperty tile = Tile(playerId);
            // The fade is waited on first; the checks that follow read the other changes sent
            // before it.
            Assert.True(PlayerLoop.RunUntil(() => tile.personRawImage.GetComponent<RawImage>().color.a == 0.5f, 10));
            Assert.Equal("HP: 9/15", tile.characterHpText.text);
            Assert.Equal(1, tile.playerDiceContainer.childCount);
            Assert.False(tile.characterNameText.gameObject.activeSelf);
            // Scale 2 gives 640 by 360 here and 1.5 gives 480 by 270 in the preview test, both 320
            // by 180 times the slider.
            Assert.Equal(new Vector2(640, 360), tile.personRawImage.GetComponent<RectTransform>().sizeDelta);
            // The spin is compared to three decimal places, since Euler angles carry float
            // rounding.
            Assert.Equal(45, tile.personRawImage.localEulerAngles.z, 3);
        }

        [Fact]
        public void AMissingPeerOffersTheRejoinThatBringsItBackAndLeavingEndsTheCall()
        {
            Start start = Host();
            using Peer peer = Join(out string playerId);
            // Resetting the call drops the connection, which brings up the rejoin button within
            // ten seconds.
            start.Do("VirtualConferenceCall.ResetCall()");
            Assert.Equal("True", start.WaitFor("? UIDndVideoConferenceController.rejoinConferenceCallButton", "True", 10));

            start.Do("UIDndVideoConferenceController.rejoinConferenceCall()");
            // The button hides at once on the tap, before the call is back.
            Assert.Equal("False", start.Do("? UIDndVideoConferenceController.rejoinConferenceCallButton"));
            Assert.True(PlayerLoop.RunUntil(() => VirtualConferenceCall.instance.ConnectionCount == 1 && Tiles().Any(t => t.videoUserId == playerId), 15));

            start.Do("UIDndGameController.onTapConfirmReturnToHomeScreen()");
            // The connection count drops at once on leaving, but the tiles are gone only after a
            // frame has run.
            Assert.Equal(0, VirtualConferenceCall.instance.ConnectionCount);
            start.Wait(0.1f);
            Assert.Empty(Tiles());
        }

        [Fact]
        public void BeforeTheGameTheSlidersActOnTheLocalPreview()
        {
            var start = new Start("TeltaBex");
            start.Wait(0.2f);
            start.Do("UIDndGameController.onTapHostOrJoinButton(false)");
            start.Do("GreenScreenPlayerController.playerGreenScreenScaleSlider = 1.5");
            start.Do("GreenScreenPlayerController.onAdjustGreenScreenScaleSlider()");
            start.Do("GreenScreenPlayerController.playerGreenScreenFadeSlider = 0.25");
            start.Do("GreenScreenPlayerController.onAdjustGreenScreenFadeSlider()");
            GameObject preview = GreenScreenPlayerController.instance.localVideo;
            Assert.True(preview.activeSelf);
            Assert.Equal(new Vector2(480, 270), preview.GetComponent<RectTransform>().sizeDelta);
            // The fade acts on the person image's alpha, not on the preview object itself.
            Assert.Equal(0.25f, preview.transform.Find("personRawImage").GetComponent<RawImage>().color.a);
        }

        [Fact]
        public void MicSpeakerAndEchoChangesRejoinTheCallAndHidingTheMicReachesTheRoom()
        {
            Start start = Host();
            start.Do("UIDndAudioController.refreshMicAndSpeaker()");
            // With no microphone there is a single "unavailable" option and the dropdown cannot be
            // used.
            Assert.Equal("unavailable", UIDndAudioController.instance.dmMicDropdown.options.Single().text);
            Assert.False(UIDndAudioController.instance.dmMicDropdown.interactable);

            Transform selfVideo = GreenScreenPlayerController.instance.selfVideo;
            start.Do("UIDndAudioController.onMicDropdownChange()");
            // The cast to object compares references, so only a newly made tile counts; the second
            // check uses Unity's ==, which treats a destroyed tile as null.
            Assert.True(PlayerLoop.RunUntil(() => (object)GreenScreenPlayerController.instance.selfVideo != selfVideo && GreenScreenPlayerController.instance.selfVideo != null, 5));

            selfVideo = GreenScreenPlayerController.instance.selfVideo;
            start.Do("UIDndAudioController.dmEchoCancellationToggle = true");
            start.Do("UIDndAudioController.onEchoCancellationToggle()");
            Assert.True(UIDndAudioController.instance.isEchoCancellation);
            Assert.True(PlayerLoop.RunUntil(() => (object)GreenScreenPlayerController.instance.selfVideo != selfVideo && GreenScreenPlayerController.instance.selfVideo != null, 5));

            start.Do("UIDndAudioController.showMicToggle = true");
            start.Do("UIDndAudioController.onToggleShowMic()");
            Assert.True(PlayerLoop.RunUntil(() => UIDndAudioController.instance.micMutedIsolated.transform.localScale == Vector3.one, 5));
        }

        [Fact]
        public void WebcamChoiceFullScreenAndTheCameraToggles()
        {
            Start start = Host();
            SwitchCameraController cameras = SwitchCameraController.instance;
            // The options are replaced so index 1 exists for the dropdown change.
            cameras.dmGameFrameCamerasDropdown.options = new List<TMPro.TMP_Dropdown.OptionData> { new TMPro.TMP_Dropdown.OptionData("--"), new TMPro.TMP_Dropdown.OptionData("Desk Cam") };
            start.Do("SwitchCameraController.dmGameFrameCamerasDropdown = 1");
            cameras.onDropdownChange(cameras.dmGameFrameCamerasDropdown);
            // The saved value is the option's text, not its index.
            Assert.Equal("Desk Cam", PlayerPrefs.GetString("SavedCamera"));

            int fullScreen = PlayerPrefs.GetInt("!FullScreen");
            // The full-screen toggle is tried only once the controller's init flag has cleared.
            start.WaitFor("? SwitchCameraController._isInit", "False");
            start.Do("SwitchCameraController.onToggleFullScreen()");
            // Toggling flips the saved value between 0 and 1, for example from 0 to 1.
            Assert.Equal(1 - fullScreen, PlayerPrefs.GetInt("!FullScreen"));

            start.Do("UIDndCameraController.enableDMNameToggle = false");
            start.Do("UIDndCameraController.onTapEnableDMNameToggle()");
            Assert.False(GreenScreenPlayerController.instance.selfVideo.GetComponent<VideoProperty>().characterNameText.gameObject.activeSelf);
            start.Do("UIDndCameraController.enableCamera(false)");
            // Turning the camera off swaps the button to the video-off texture.
            Assert.Equal(UIDndVideoConferenceController.instance.videoOffTexture, UIDndVideoConferenceController.instance.videoButtonImage.texture);
        }

        [Fact]
        public void FaceTrackingFollowsTheRaceAndAnAvatarLoadsFromItsUrl()
        {
            var start = new Start("TeltaBex");
            start.Wait(0.2f);
            start.Do("FaceMaskActionUnits.setRaceFaceTracking(orc)");
            Assert.Equal("True", start.Do("? FaceMaskActionUnits.isOrc"));
            Assert.Equal("False", start.Do("? FaceMaskActionUnits.isDwarf"));

            const string url = "https://models.readyplayer.me/avatar-1.glb";
            // The bytes are put at the rewritten URL first, so the avatar load finds content to
            // download.
            using (var http = new System.Net.Http.HttpClient()) http.PutAsync(UnityEngine.Networking.StubNetwork.Rewrite(url), new System.Net.Http.ByteArrayContent(new byte[] { 0x67, 0x6c, 0x54, 0x46 })).Wait();
            start.Do("ReadyPlayerMeLoadAvatar.avatarPlayerUrlField = " + url);
            start.Do("ReadyPlayerMeLoadAvatar.LoadRPMAvatar()");
            // The status reads "Loading..." right after the call, before any frame has run.
            Assert.Equal("Loading...", start.Do("? ReadyPlayerMeLoadAvatar.playerAvatarStatus.text"));
            Assert.Equal("", start.WaitFor("? ReadyPlayerMeLoadAvatar.playerAvatarStatus.text", ""));
            // The avatar takes its name from the URL's last path segment without the extension.
            Assert.Equal("avatar-1", ReadyPlayerMeLoadAvatar.instance.currentAvatar.name);
            Assert.Equal(ReadyPlayerMeLoadAvatar.instance.targetParent, ReadyPlayerMeLoadAvatar.instance.currentAvatar.transform.parent);
        }

        [Fact]
        public void StreamingSendsTheGameViewToTheVirtualWebcamAndTheToolbarPinsTheWindow()
        {
            Start start = Host();
            start.Do("UIDndGameController.onTapThirdPartyVideoMode()");
            start.Wait(0.2f);
            // The third-party mode enables UnityCapture and disables the conference camera.
            Assert.Equal("True", start.Do("? UnityCapture.enabled"));
            Assert.Equal("False", start.Do("? ConferenceVirtualCamera.enabled"));
            Assert.Equal(1, PlayerPrefs.GetInt("ShowCameraSetUp"));
            start.Do("UIDndSetUpCameraController.onTapApp(zoom)");
            Assert.Equal("False", start.Do("? UIDndSetUpCameraController.skypeInstructions"));
            // The capture interface is a private instance field, so it is read by reflection from
            // the scene's UnityCapture.
            var capture = typeof(UnityCapture).GetField("CaptureInterface", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<UnityCapture>());
            // Sending a 1280 by 720 texture reports success, so the capture path accepts the game
            // view's size.
            Assert.Equal(UnityCapture.ECaptureSendResult.SUCCESS, ((UnityCapture.Interface)capture).SendTexture(new RenderTexture(1280, 720, 0)));
            start.Do("UIDndWeatherController.onSelectWeather(rain)");
            Assert.Equal("True", start.Do("? UIDndGameController.mainCamera"));

            start.Do("UIDndLayoutController.changeToWindowedMode(false)");
            // Leaving full screen turns on the transparent window with the game master's toolbar.
            Assert.Equal("True", start.WaitFor("? UIDndLayoutController.dmToolbar", "True"));
            Assert.True(DndConfig.IS_TRANSPARENT_WINDOW && TransparentWindow.instance.isActiveAndEnabled);
            // Over the toolbar the window takes clicks: the layered and transparent bits are cleared, no other is set.
            start.Do("Input.mousePosition = (10, 700, 0)");
            start.Wait(0.1f);
            Assert.Equal(0, TransparentWindow.GetWindowLong(IntPtr.Zero, -20));
            start.Do("UIDndLayoutController.onTapPinWindow(left)");
            // Off the toolbar clicks fall through, until the window mode ends.
            start.Do("Input.mousePosition = (900, 300, 0)");
            start.Wait(0.1f);
            // A nonzero value means the window no longer takes clicks away from the toolbar.
            Assert.NotEqual(0, TransparentWindow.GetWindowLong(IntPtr.Zero, -20));
            start.Do("UIDndLayoutController.changeToWindowedMode(true)");
            Assert.False(DndConfig.IS_TRANSPARENT_WINDOW || TransparentWindow.instance.isActiveAndEnabled);
            // Ending the window mode clears the value again, wherever the pointer is.
            Assert.Equal(0, TransparentWindow.GetWindowLong(IntPtr.Zero, -20));
            Assert.Equal("True", start.WaitFor("? UIDndLayoutController.dmGameToolbarInApp", "True"));
        }
    }
}
