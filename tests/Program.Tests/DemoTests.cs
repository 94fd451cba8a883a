/*
 * Xunit tests that open a scene through Start and drive it with text commands: "? path" reads a
 * member back as a string, "click path" presses a button, and other lines assign values or call
 * methods. Wait and WaitFor let the player loop run frames between the steps. Logged swaps
 * Console.Out for a buffer, so the assertions read what scripts log from the console. All tests
 * sit in the PlayerLoop collection, so xunit runs none of them in parallel with another, since
 * they share the loop, the screen, Time and PlayerPrefs.
 */
using System;
using System.IO;
using Com.TheFallenGames.OSA.CustomAdapters.DateTimePicker;
using DorreRel;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The demo and tool scenes: the spells list and its more-info panel, the OSA demos, the microphone visuals, the
    // webcam test, the carousel, the reflection, dragging UI, the menu scene and the developers' test scripts.
    [Collection("PlayerLoop")]
    public class DemoTests
    {
        /// <summary>
        /// Path prefix of the spells list's first views holder; a test appends a member name to
        /// read or click it.
        /// </summary>
        const string Row = "ExpandItemToVariableSizeExample._VisibleItems[0].";

        // What the scripts log while the action runs.
        // What the action logs; with a line to wait for, the frames run on until it is logged.
        static string Logged(Action action, string until = null)
        {
            // Console.Out is put back in finally, so an action that throws still leaves later
            // tests writing to the real console rather than to this buffer.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
                // The check reads the whole buffer, so a line logged while the action itself ran
                // already satisfies the wait; 10 is the limit handed to RunUntil.
                if (until != null) PlayerLoop.RunUntil(() => log.ToString().Contains(until), 10);
            }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        [Fact]
        public void TheSpellsFillTheRowsThatLearnRemoveExpandAndCollapse()
        {
            var start = new Start("SpellList");
            // WaitFor runs frames until the query gives the expected text and returns what the
            // query gave; the list fills only after the scene has started.
            Assert.Equal("4", start.WaitFor("? ExpandItemToVariableSizeExample.VisibleItemsCount", "4"));
            // A row's title text holds the spell name, a newline, then the description.
            Assert.StartsWith("Fire Bolt\nA streak of flame", start.Do("? " + Row + "titleText"));
            Assert.Equal("Shield", start.Do("? ExpandItemToVariableSizeExample._VisibleItems[3].itemPropertiesText"));

            // Learning adds the name to spellsAdded and hides the row's learn button (it reads
            // False); removing reverses both.
            start.Do("click " + Row + "learnItemButton");
            Assert.Equal("[Fire Bolt]", start.Do("? OptimizedScrollViewSpellsList.spellsAdded"));
            Assert.Equal("False", start.Do("? " + Row + "learnItemButton"));
            start.Do("click " + Row + "removeItemButton");
            Assert.Equal("[]", start.Do("? OptimizedScrollViewSpellsList.spellsAdded"));
            Assert.Equal("True", start.Do("? " + Row + "learnItemButton"));

            start.Do("click " + Row + "expandCollapseButton");
            // Expanding is animated: this waits, within the limit of 2, for the height to leave
            // 100, then Wait(0.3f) lets it settle before the arrow is read.
            PlayerLoop.RunUntil(() => start.Do("? " + Row + "root.rect.height") != "100", 2);
            start.Wait(0.3f);
            // Precision 3 compares the angles at three decimal places, which absorbs float noise
            // in the rotation.
            Assert.Equal(90, float.Parse(start.Do("? " + Row + "expandCollapseArrow.localEulerAngles.z")), 3);
            Assert.True(float.Parse(start.Do("? " + Row + "root.rect.height")) > 100);
            // Collapsing brings the height back to 100 and turns the arrow to 270.
            start.Do("click " + Row + "expandCollapseButton");
            Assert.Equal("100", start.WaitFor("? " + Row + "root.rect.height", "100"));
            Assert.Equal(270, float.Parse(start.Do("? " + Row + "expandCollapseArrow.localEulerAngles.z")), 3);
        }

        [Fact]
        public void LearnedSpellsAndCantripsCountAgainstTheirMaximums()
        {
            var start = new Start("SpellList");
            start.Wait(0.1f);
            // The spells maximum is set to 2; the cantrip maximum stays at 0, which the texts show
            // as "/0".
            start.Do("OptimizedScrollViewSpellsList.spellsKnownAmount = 2");
            start.Do("OptimizedScrollViewSpellsList.showLearnedSpellsText()");
            // Only the spells text is shown; the cantrip toolbar text stays hidden.
            Assert.Equal("True", start.Do("? OptimizedScrollViewSpellsList.spellsKnownText.gameObject"));
            Assert.Equal("False", start.Do("? OptimizedScrollViewSpellsList.cantripsKnownTextToolbar.gameObject"));

            // Adding magic-missile twice still counts 1 of 2, so a duplicate is not counted again;
            // level 0 counts fire-bolt as a cantrip.
            start.Do("OptimizedScrollViewSpellsList.addLearnedSpell(1, magic-missile)");
            start.Do("OptimizedScrollViewSpellsList.addLearnedSpell(1, magic-missile)");
            start.Do("OptimizedScrollViewSpellsList.addLearnedSpell(0, fire-bolt)");
            // Each count is written to both the toolbar and the plain text; the test reads one of
            // each.
            Assert.Equal("known spells: 1/2", start.Do("? OptimizedScrollViewSpellsList.spellsKnownTextToolbar"));
            Assert.Equal("cantrips: 1/0", start.Do("? OptimizedScrollViewSpellsList.cantripsKnownText"));

            // Removing fire-bolt lowers only the cantrip count.
            start.Do("OptimizedScrollViewSpellsList.removeLearnedSpell(fire-bolt)");
            Assert.Equal("cantrips: 0/0", start.Do("? OptimizedScrollViewSpellsList.cantripsKnownTextToolbar"));
            Assert.Equal("known spells: 1/2", start.Do("? OptimizedScrollViewSpellsList.spellsKnownText"));
        }

        /// <summary>
        /// Each kind gets its own fields, one per line: a weapon its damage and properties, armor
        /// its armor class and dex bonus, a spell its duration and casting time, then the
        /// description.
        /// </summary>
        [Theory]
        [InlineData("/api/equipment/longsword", "weight: 3\ncost: 15gp\ndamage: 1d8\ndamage type: slashing\nproperties:\nVersatile\n\n")]
        [InlineData("/api/equipment/chain-mail", "weight: 55\ncost: 75gp\narmor: 16\ndex bonus: false\nInterlocking metal rings")]
        [InlineData("/api/spells/magic-missile", "duration: Instantaneous\ncasting time: 1 action\ndamage type: force\nThree glowing darts fly")]
        public void MoreInfoFillsBothTextsFromTheApi(string path, string shown)
        {
            var start = new Start("SpellList");
            start.Wait(0.1f);
            // The more-info window opens at once, but the text arrives only after the fetch, so
            // the test waits up to 5 for it to become non-empty.
            start.Do("UIOptimizedScrollViewController.onTapShowMoreInfo(" + path + ")");
            Assert.Equal("True", start.Do("? UIOptimizedScrollViewController.moreInfoToolbarWindow"));
            PlayerLoop.RunUntil(() => start.Do("? UIOptimizedScrollViewController.inventoryDescriptionText") != "", 5);
            // The window's text and the toolbar's text get the same description.
            Assert.StartsWith(shown, start.Do("? UIOptimizedScrollViewController.inventoryDescriptionText"));
            Assert.StartsWith(shown, start.Do("? UIOptimizedScrollViewController.inventoryDescriptionToolbarText"));
        }

        [Fact]
        public void MoreInfoComesFromTheCacheTheSecondTimeAndAFailureChangesNothing()
        {
            var start = new Start("SpellList");
            start.Wait(0.1f);
            start.Do("UIOptimizedScrollViewController.onTapShowMoreInfo(/api/equipment/shortbow)");
            // Each fetched path adds one entry to _loadedAPIDescriptions.
            string shortbow = start.WaitFor("? UIOptimizedScrollViewController._loadedAPIDescriptions.Count", "1");
            start.Do("UIOptimizedScrollViewController.onTapShowMoreInfo(/api/equipment/chain-mail)");
            start.WaitFor("? UIOptimizedScrollViewController._loadedAPIDescriptions.Count", "2");

            // Asking for shortbow again shows its text straight away with no wait, and the count
            // still reads 2 later, so the stored description is reused.
            start.Do("UIOptimizedScrollViewController.onTapShowMoreInfo(/api/equipment/shortbow)");
            Assert.StartsWith("weight: 2\ncost: 25gp", start.Do("? UIOptimizedScrollViewController.inventoryDescriptionToolbarText"));

            string log = Logged(() =>
            {
                // A 404 for an unknown item is logged, the shortbow text stays shown and nothing
                // is added to the cache.
                start.Do("UIOptimizedScrollViewController.onTapShowMoreInfo(/api/equipment/no-such-item)");
                start.Wait(1);
            });
            Assert.Contains("404", log);
            Assert.StartsWith("weight: 2\ncost: 25gp", start.Do("? UIOptimizedScrollViewController.inventoryDescriptionText"));
            Assert.Equal("2", start.Do("? UIOptimizedScrollViewController._loadedAPIDescriptions.Count"));
        }

        [Fact]
        public void TheDateTimePickerOpensAtStartFromTheDrawerAndFromItsButton()
        {
            var start = new Start("OSADemos");
            start.Wait(0.1f);
            // The scene opens one picker on its own at start.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<DateTimePickerDialog>());
            // The drawer's second child is the panel the demo added as "Show another"; its first
            // child is the button.
            Assert.Equal("Show another", start.Do("? DrawerCommandPanel.transform.GetChild(1).name"));
            // The drawer's gallery slider object is inactive in this demo.
            Assert.Equal("False", start.Do("? DrawerCommandPanel.galleryEffectSetting.gameObject"));

            // Each of the two clicks opens one more picker, three in all.
            start.Do("click DrawerCommandPanel.transform.GetChild(1).GetChild(0).gameObject");
            start.Do("click ShowDateTimePickerButton.gameObject");
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<DateTimePickerDialog>().Length);
        }

        [Fact]
        public void EachOrientationShowsItsOwnPrefabAndTheContentSizeFitterItemsTakeTheIconsInTurn()
        {
            // OrientationDemo picks the views holder type from the screen's shape: landscape gives
            // LandscapeVH, portrait gives PortraitVH made from portraitPrefab.
            Screen.SetResolution(1920, 1080, false);
            var start = new Start("OSADemos");
            start.Wait(0.1f);
            Assert.EndsWith("LandscapeVH", start.Do("? OrientationDemo._VisibleItems[2]"));
            Assert.Equal("Shield", start.Do("? OrientationDemo._VisibleItems[2].titleText"));
            Assert.Equal("An invisible barrier of magical force.", start.Do("? OrientationDemo._VisibleItems[2].contentText"));

            Screen.SetResolution(1080, 1920, false);
            try
            {
                start.Wait(0.1f);
                Assert.EndsWith("PortraitVH", start.Do("? OrientationDemo._VisibleItems[2]"));
                Assert.Equal("portraitPrefab(Clone)", start.Do("? OrientationDemo._VisibleItems[2].root.name"));
                // Content has exactly three children after the switch, so no rows of the old
                // orientation are left behind.
                Assert.Equal("3", start.Do("? OrientationDemo.Parameters.Content.childCount"));
            }
            finally
            {
                // Landscape is restored even when an assertion fails, so later tests start at 1920
                // by 1080.
                Screen.SetResolution(1920, 1080, false);
            }

            // Titles follow the index ("Item 2" at index 2) and the icons alternate, 32 pixels
            // wide for item 1 and 64 for item 2.
            start.Do("ContentSizeFitterDemo.SetItemsCount(3)");
            Assert.Equal("Item 2", start.Do("? ContentSizeFitterDemo._VisibleItems[2].titleText"));
            Assert.Equal("64", start.Do("? ContentSizeFitterDemo._VisibleItems[2].icon.texture.width"));
            Assert.Equal("32", start.Do("? ContentSizeFitterDemo._VisibleItems[1].icon.texture.width"));
            Assert.Equal("False", start.Do("? ContentSizeFitterDemo.Parameters.freezeContentEndEdgeOnCountChange"));
        }

        [Fact]
        public void TheSilentMicrophoneFlattensTheVisualsAndSlowsTimeUntilAnotherSceneResetsIt()
        {
            var start = new Start("Microphone");
            start.Wait(0.1f);
            Assert.Equal("(1.00, 0.00, 1.00)", start.Do("? Sample_spectrumCurve.objectList[0].localScale"));
            Assert.Equal("(1.00, 0.00, 1.00)", start.Do("? Scale_SpectrumData.objectList[2].localScale"));
            Assert.Equal("0", start.Do("? Light.intensity"));
            Assert.Equal("0", start.Do("? Range_Selection.selectRanges[1].loudness"));
            Assert.Equal("0.25", start.Do("? Time.timeScale"));
            // The device dropdown stays empty, while the microphone still reports itself
            // initialized.
            Assert.Equal("0", start.Do("? Dropdown.options.Count"));
            Assert.Equal("True", start.Do("? MicControlC.Initialized"));

            // Loading Menu puts Time.timeScale back to 1; it is global, so leaving it at 0.25
            // would slow every later test.
            start.Do("scene Menu");
            start.Wait(0.1f);
            Assert.Equal("1", start.Do("? Time.timeScale"));
        }

        [Fact]
        public void WithoutAWebcamTheTestCamReportsIt()
        {
            // Without a camera, TestCam logs both errors and its webCamTexture stays null;
            // CommandRunner.Execute runs the query with no Start object at hand.
            string log = Logged(() => new Start("Webcam").Wait(0.1f));
            Assert.Contains("Camera creation error!", log);
            Assert.Contains("ERROR: Camera not opened!", log);
            Assert.Equal("null", CommandRunner.Execute("? TestCam.webCamTexture"));
        }

        [Fact]
        public void TheCarouselGoesNextPreviousToTheSecondCardAndSelects()
        {
            var start = new Start("Carousel");
            // Wait(0.6f) lets the carousel finish setting up before it is scrolled.
            start.Wait(0.6f);
            Assert.Equal("0", start.Do("? ExampleScriptInstructions.currentIndex"));
            // Next twice from 0 gives 2; Previous then gives 1, and GoToSecondCard leaves the
            // carousel on index 1.
            start.Do("ExampleScriptInstructions.ScrollNext()");
            start.Do("ExampleScriptInstructions.ScrollNext()");
            Assert.Equal("2", start.Do("? ExampleScriptInstructions.currentIndex"));
            start.Do("ExampleScriptInstructions.ScrollPrevious()");
            start.Do("ExampleScriptInstructions.GoToSecondCard()");
            Assert.Equal("1", start.Do("? CarouselViewInstructions.GetCurrentItem()"));
            // Select(3) is stored apart from currentIndex: after currentIndex is reset to 0,
            // SelectItem still logs index 3 and sets currentIndex back to 3.
            start.Do("ExampleScriptInstructions.Select(3)");
            start.Do("ExampleScriptInstructions.currentIndex = 0");
            Assert.Contains("Selected Index: 3", Logged(() => start.Do("ExampleScriptInstructions.SelectItem()")));
            Assert.Equal("3", start.Do("? ExampleScriptInstructions.currentIndex"));
        }

        [Fact]
        public void TheReflectionProbeFollowsTheCameraMirroredBelowTheFloor()
        {
            var start = new Start("Reflection");
            // The probe mirrors the camera in the floor plane y = 0, so (3, 2, 5) becomes (3, -2,
            // 5) after a frame.
            start.Do("Camera.transform.position = (3, 2, 5)");
            start.Wait(0.1f);
            Assert.Equal("(3.00, -2.00, 5.00)", start.Do("? RFX4_RealtimeReflection.transform.position"));
        }

        [Fact]
        public void DraggedPanelsKeepTheGrabbedPointUnderTheMouseAndTheCustomOneStaysInItsParent()
        {
            var start = new Start("DragUI");
            start.Do("Screen.SetResolution(1920, 1080, false)");
            start.Wait(0.1f);
            // DragUI keeps the offset from the mouse that it had at drag start: (450, 380) minus
            // (500, 400) is (-50, -20), which added to (700, 100) gives (650, 80).
            start.Do("DragUI.transform.position = (450, 380, 0)");
            start.Do("Input.mousePosition = (500, 400, 0)");
            start.Do("DragUI.OnBeginDrag(null)");
            start.Do("Input.mousePosition = (700, 100, 0)");
            start.Do("DragUI.OnDrag(null)");
            Assert.Equal("(650.00, 80.00, 0.00)", start.Do("? DragUI.transform.position"));

            start.Do("Input.mousePosition = (960, 540, 0)");
            // The custom panel is read in its parent's local space; the same mouse move lands at
            // (57.74, 38.49), and with parentClamp on it is held inside the parent at (50, 25).
            start.Do("DragUICustom.OnBeginDrag(null)");
            start.Do("Input.mousePosition = (1500, 900, 0)");
            start.Do("DragUICustom.OnDrag(null)");
            Assert.Equal("(57.74, 38.49, 0.00)", start.Do("? DragUICustom.transform.localPosition"));
            start.Do("DragUICustom.parentClamp = true");
            start.Do("DragUICustom.OnDrag(null)");
            Assert.Equal("(50.00, 25.00, 0.00)", start.Do("? DragUICustom.transform.localPosition"));
        }

        [Fact]
        public void TheMenuAddsCombatEntriesAndLoadsAScene()
        {
            var start = new Start("Menu");
            start.Wait(0.1f);
            // Each tap adds one combatPrefab clone under parentContainer.
            start.Do("TestAddObject.onTapAddCombatPrefab()");
            start.Do("TestAddObject.onTapAddCombatPrefab()");
            Assert.Equal("2", start.Do("? TestAddObject.parentContainer.childCount"));
            Assert.Equal("combatPrefab(Clone)", start.Do("? TestAddObject.parentContainer.GetChild(1).name"));

            // NextScene loads the named scene; finding the carousel script active shows the load
            // happened.
            start.Do("nextScene.NextScene(Carousel)");
            start.Wait(0.1f);
            Assert.Equal("True", start.Do("? ExampleScriptInstructions.gameObject"));

            // A name missing from the build is logged, and afterwards no nextScene object is
            // found.
            start = new Start("Menu");
            Assert.Contains("Scene 'Nowhere' is not in the build", Logged(() =>
            {
                start.Do("nextScene.NextScene(Nowhere)");
                start.Wait(0.1f);
            }));
            Assert.Null(UnityEngine.Object.FindObjectOfType<nextScene>());
        }

        [Fact]
        public void TheDorreRelTestScriptConnectsAnAnonymousUserThenItsSavedSession()
        {
            var start = new Start("DorreRelTest");
            // The first second of frames already sends analytics data before any user exists.
            Assert.Contains("[Test] sendAmplitudeData success", Logged(() => start.Wait(1)));
            // initUser connects an anonymous user and saves its userId in PlayerPrefs under
            // "userId".
            start.Do("Test.initUser()");
            PlayerLoop.RunUntil(() => Globals.user != null && !string.IsNullOrEmpty(Globals.user.userId), 5);
            string userId = Globals.user.userId;
            Assert.Equal(userId, PlayerPrefs.GetString("userId"));

            string log = Logged(() =>
            {
                // A second initUser connects with the saved id and goes on to update the channel;
                // Logged runs frames until that line appears.
                start.Do("Test.initUser()");
            }, "[Test] updatingChannel");
            Assert.Contains("[Test] connectUser user: {\"userId\":\"" + userId, log);
            Assert.Contains("[Test] updatingChannel", log);
        }

        [Fact]
        public void TheTeltaBexTestScriptAddsAChannelForAnAnonymousUser()
        {
            // The version check logs onError, then the script connects an anonymous user, adds a
            // channel and lists channels; Logged runs frames until the count line appears.
            string log = Logged(() =>
            {
                var start = new Start("TeltaBexTest");
                start.Wait(0.5f);
                start.Do("Test.initUser()");
            }, "[Test] getChannels count:");
            Assert.Contains("[TEST] checkversion onError", log);
            Assert.Contains("[Test] connectAnonymousUser user:", log);
            Assert.Contains("addChannel success", log);
            // The server is shared by every test of the run, so channels of others may be listed too.
            Assert.Matches(@"\[Test\] getChannels count: [1-9]", log);
        }
    }
}
