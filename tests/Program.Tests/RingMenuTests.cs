/*
 * Exercises the ring menu on real uploads: each test hosts, uploads a PNG through a media window,
 * then right-clicks the resulting list and picks a piece of the ring. RightClick pins the list and
 * the pointer so the pieces sit at fixed screen points, and checks that the mode goes to Menu and
 * back to Play with no ring left. Library reads the user's stored media for a category by running
 * frames until its callback fires. Temporary files sit in one directory per test instance.
 */
using System;
using System.IO;
using System.Linq;
using DorreRel;
using TeltaBex;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The right-click ring menu from the start: a right click over the user's media opens the ring at the pointer, and a
    // left click on a piece runs it: Delete (above) removes the media from the library or the shared image from the
    // room, Close (lower right) only closes, Copy (lower left) places a copy beside the media.
    [Collection("PlayerLoop")]
    public class RingMenuTests : RoomTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own temporary directory.
        /// </summary>
        readonly string files = Directory.CreateTempSubdirectory("ringmenu").FullName;

        // The room a test hosted leaves the shared server, as the game master's leaving removes it.
        public override void Dispose()
        {
            base.Dispose();
            // The delete is recursive because the uploads leave files in the directory.
            Directory.Delete(files, true);
        }

        // Picks a 4x2 PNG in the open upload window and uploads it with the window's own button.
        void Upload(Start start, string upload = "click UploadManager.uploadMediaButton")
        {
            // A GUID file name keeps the files apart when a test uploads more than once.
            string path = Path.Combine(files, Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAEElEQVR4nGP4z8AARwzIHABvqgf5gNwAKAAAAABJRU5ErkJggg=="));
            start.Do("answer " + path);
            start.Do("UploadManager.openFile()");
            // upload is the sending command; callers pass a controller's own upload method where
            // its window has one.
            start.Do(upload);
        }

        static Media[] Library(string category)
        {
            Media[] medias = null;
            // The callback fills medias; RunUntil runs frames with a limit of 5, and if the
            // callback never comes the method returns null.
            UserContentManager.getUserContent(category, list => medias = list.ToArray());
            PlayerLoop.RunUntil(() => medias != null, 5);
            return medias;
        }

        // The list shown at a free place of the screen, a right click on it, then a left click on a piece of the ring.
        static void RightClick(Start start, string list, int piece)
        {
            // With no list the pointer is used as it is, as when the target is the shared image in
            // the scene.
            if (list != null) start.Do(list + ".position = (600, 400, 0)");
            // The pointer sits 10 right and 5 up from the list; the pieces lie 40 pixels up, or 40
            // across and 20 down, from it, indexed 0, 1 and 2.
            start.Do("Input.mousePosition = (610, 405, 0)");
            start.Do("key Mouse1");
            start.Wait(0.1f);
            Assert.Equal("Menu", start.Do("? UIScrollViewController.currentMode"));
            start.Do("Input.mousePosition = " + new[] { "(610, 445, 0)", "(650, 385, 0)", "(570, 385, 0)" }[piece]);
            start.Do("key Mouse0");
            start.Wait(0.1f);
            Assert.Equal("Play", start.Do("? UIScrollViewController.currentMode"));
            Assert.Null(UnityEngine.Object.FindObjectOfType<RightClickMenu.RingMenu>());
        }

        [Fact]
        public void DeleteRemovesAnUploadedImageFromTheLibraryAndItsList()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndImagesController.showUploadCustomBGWindow(true)");
            Upload(start);
            Assert.Equal("1", start.WaitFor("? UIDndImagesController.dmImagesContainer.childCount", "1"));

            // Piece 0 must empty both the list and the stored image library.
            RightClick(start, "UIDndImagesController.dmImagesContainer", 0);
            Assert.Equal("0", start.WaitFor("? UIDndImagesController.dmImagesContainer.childCount", "0"));
            Assert.True(PlayerLoop.RunUntil(() => Library("image").Length == 0, 5));
        }

        [Fact]
        public void CopyPlacesACopyBesideItCloseDoesNothingAndAClickBesideOpensNoMenu()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDnd2DCreaturesController.showUploadCustomCreatureWindow(true)");
            Upload(start, "UIDnd2DCreaturesController.onTapUploadBackgroundFile()");
            Assert.Equal("1", start.WaitFor("? UIDnd2DCreaturesController.monster2DGrid.childCount", "1"));

            // Piece 2 must add a second entry with the original's media id, also listed in the
            // item toolbar.
            RightClick(start, "UIDnd2DCreaturesController.monster2DGrid", 2);
            Transform grid = UIDnd2DCreaturesController.instance.monster2DGrid;
            Assert.Equal(2, grid.childCount);
            Assert.Equal(grid.GetChild(0).GetComponent<Creature2DPanel>().mediaId, grid.GetChild(1).GetComponent<Creature2DPanel>().mediaId);
            Assert.Contains(grid.GetChild(1).gameObject, RightClickMenu.ItemListController.Instance.itemsToolbar);

            // Piece 1 must leave two entries, and the library must still hold one creature, so the
            // copy stored no new media.
            RightClick(start, "UIDnd2DCreaturesController.monster2DGrid", 1);
            Assert.Equal(2, grid.childCount);
            Assert.Single(Library("creature"));

            // A right click at (900, 100), away from any list, must leave the mode at Play.
            start.Do("Input.mousePosition = (900, 100, 0)");
            start.Do("key Mouse1");
            start.Wait(0.1f);
            Assert.Equal("Play", start.Do("? UIScrollViewController.currentMode"));
        }

        [Fact]
        public void DeleteRemovesABackgroundOrAMapFromItsLibrary()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndBackgroundController.showUploadCustomBGWindow(true)");
            Upload(start, "UIDndBackgroundController.onTapUploadBackgroundFile()");
            Assert.Equal("1", start.WaitFor("? UIDndBackgroundController.customBGContainer.childCount", "1"));
            start.Do("UIDndMapController.showUploadCustomMapWindow(true)");
            Upload(start);
            Assert.Equal("1", start.WaitFor("? UIDndMapController.customMapContainer.childCount", "1"));

            // Each list is deleted on its own, and its own library checked: background first, then
            // map.
            RightClick(start, "UIDndBackgroundController.customBGContainer", 0);
            Assert.Equal("0", start.WaitFor("? UIDndBackgroundController.customBGContainer.childCount", "0"));
            Assert.True(PlayerLoop.RunUntil(() => Library("background").Length == 0, 5));
            RightClick(start, "UIDndMapController.customMapContainer", 0);
            Assert.Equal("0", start.WaitFor("? UIDndMapController.customMapContainer.childCount", "0"));
            Assert.True(PlayerLoop.RunUntil(() => Library("map").Length == 0, 5));
        }

        [Fact]
        public void DeleteRemovesASharedImageFromTheRoomForThePlayers()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            using (Peer peer = Join())
            {
                start.Do("UIDndImagesController.showUploadCustomBGWindow(true)");
                Upload(start);
                Assert.Equal("1", start.WaitFor("? UIDndImagesController.dmImagesContainer.childCount", "1"));
                // Tapping the panel and clicking at the pointer must put one child tagged media
                // into the scene; the peer must count one child.
                UIDndImagesController.instance.dmImagesContainer.GetChild(0).GetComponent<CustomImagePanel>().onTapCustomImage();
                start.Do("Input.mousePosition = (610, 405, 0)");
                start.Do("key Mouse0");
                start.Wait(0.1f);
                Transform scene = GreenScreenPlayerController.instance.greenScreenGroup;
                Assert.Single(scene.Cast<Transform>(), child => child.tag == "media");
                peer.Do("? GreenScreenPlayerController.greenScreenGroup.childCount");
                Assert.NotNull(peer.WaitForLine("= 1"));

                // With no list the right click lands on the placed image; after Delete the host
                // has no media child and the peer, after a one-unit wait, reports zero children.
                RightClick(start, null, 0);
                Assert.DoesNotContain(scene.Cast<Transform>(), child => child.tag == "media");
                peer.Do("wait 1");
                peer.Do("? GreenScreenPlayerController.greenScreenGroup.childCount");
                Assert.NotNull(peer.WaitForLine("= 0"));
            }
        }
    }
}
