/*
 * Drives the media-upload flow through the command runner and checks what it produces. Each test
 * signs up, hosts a room, writes small files into a per-instance temp folder, answers the file
 * dialog with a path and triggers the upload controls. Results are checked three ways: the rows or
 * containers the controllers fill, the listing UserContentManager fetches per category, and the
 * bytes the server returns for the stored URL. The file helpers share the folder field, which
 * Dispose deletes after the base cleanup. The class joins the PlayerLoop collection, which
 * disables parallel runs, because every test drives the one static player loop and the static
 * controller instances.
 */
using System;
using System.IO;
using System.Linq;
using DorreRel;
using TeltaBex;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests
{
    // Uploads from the start: a file picked through the file dialog goes through content/new and the signed S3
    // upload into the user's media library ("teltabex"), which lists it per category and keeps it on the server.
    [Collection("PlayerLoop")]
    public class UploadTests : RoomTest
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test writes into its own folder
        /// and a name reused by another test cannot clash.
        /// </summary>
        readonly string files = Directory.CreateTempSubdirectory("uploads").FullName;

        // The room a test hosted leaves the shared server, as the game master's leaving removes it.
        public override void Dispose()
        {
            base.Dispose();
            // The true flag deletes recursively; without it Directory.Delete throws on a folder
            // that still holds the files written by File.
            Directory.Delete(files, true);
        }

        // A tiny real file: a 4x2 PNG, a 3x2 GIF, a short WAV or any other bytes.
        string File(string name)
        {
            string path = Path.Combine(files, name);
            // Lowercasing lets "CASTLE.PNG" get the PNG bytes, while an unknown extension such as
            // ".txt" falls through to the three plain bytes.
            string extension = Path.GetExtension(name).ToLower();
            byte[] bytes = extension == ".png" ? Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAEElEQVR4nGP4z8AARwzIHABvqgf5gNwAKAAAAABJRU5ErkJggg==")
                : extension == ".gif" ? Convert.FromBase64String("R0lGODlhAwACAIAAAAAAAP///ywAAAAAAwACAAACAkQBADs=")
                : extension == ".wav" ? Convert.FromBase64String("UklGRiwAAABXQVZFZm10IBAAAAABAAEAQB8AAIA+AAACABAAZGF0YQgAAAAAAQABAAEAAQ==")
                : new byte[] { 1, 2, 3 };
            // WriteAllBytes replaces a file of the same name, so writing "beep.wav" twice in one
            // test leaves one file with the same content.
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }

        // Picks the file in the open upload window, types the title if any, and clicks upload.
        void Upload(Start start, string path, string title = null)
        {
            // The dialog's answer is set before openFile runs, so the file openFile picks is this
            // path.
            start.Do("answer " + path);
            start.Do("UploadManager.openFile()");
            // A title is typed only when one is given: image uploads pass none, while music keeps
            // the upload button off without one.
            if (title != null) start.Do("UploadManager.customMediaTitleInputField = " + title);
            start.Do("click UploadManager.uploadMediaButton");
        }

        // The rows of the music list in the window of the current layout.
        static CustomMedia[] Rows() => (DndConfig.IS_TRANSPARENT_WINDOW ? UploadManager.instance.uploadCustomMediaScrollViewContainerToolbar
            : UploadManager.instance.uploadCustomMediaScrollViewContainer).GetComponentsInChildren<CustomMedia>();

        /// <summary>
        /// Indexes the rows in child order; it throws IndexOutOfRangeException if there are not yet
        /// i+1 rows, which is why tests first wait on Rows().Length.
        /// </summary>
        static CustomMedia Row(int i) => Rows()[i];

        static byte[] Served(string url)
        {
            // Blocks on the task's Result, so the request completes before the method returns.
            StubNetwork.Reply reply = StubNetwork.GetAsync(url).Result;
            // A failed reply gives null, so comparing it with the expected bytes fails the assert
            // instead of throwing.
            return reply.Success ? reply.Data : null;
        }

        static Media[] Library(string category)
        {
            Media[] medias = null;
            // The list comes back through a callback, so medias stays null until the request
            // finishes.
            UserContentManager.getUserContent(category, list => medias = list.ToArray());
            // Frames are pumped for at most five seconds; if the callback has not run by then, the
            // method returns null.
            PlayerLoop.RunUntil(() => medias != null, 5);
            return medias;
        }

        [Fact]
        public void UploadedMusicIsStoredAndListedWithItsTitle()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            string wav = File("beep.wav");
            start.Do("UIDndAudioController.showUploadCustomAudioWindow()");
            Upload(start, wav, "Tavern Tune");
            // The uploading window opens at once on the click and is checked before any frame has
            // run.
            Assert.Equal("True", start.Do("? UploadManager.uploadingWindow"));
            // It closes when the upload finishes, and by then the upload window is closed as well.
            Assert.Equal("False", start.WaitFor("? UploadManager.uploadingWindow", "False"));
            Assert.Equal("False", start.Do("? UploadManager.uploadCustomMediaWindow"));
            Assert.True(PlayerLoop.RunUntil(() => Rows().Length == 1, 5));
            Assert.Equal("Tavern Tune", Row(0).customMediaInputField.text);

            Media media = Assert.Single(Library("music"));
            // The stored URL points at the bucket host with a single path segment that keeps the
            // ".wav" extension of the picked file.
            Assert.Matches(@"^https://arealmugc\.s3\.us-east-1\.amazonaws\.com/[^/]+\.wav$", media.url);
            // The server returns the same bytes that were picked, so the upload is checked end to
            // end rather than only its listing.
            Assert.Equal(System.IO.File.ReadAllBytes(wav), Served(media.url));
        }

        [Fact]
        public void EachPictureCategoryUploadsIntoItsOwnList()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndBackgroundController.showUploadCustomBGWindow(true)");
            start.Do("answer " + File("CASTLE.PNG"));
            start.Do("UploadManager.openFile()");
            // The preview shows as soon as an image is picked, before any upload.
            Assert.Equal("True", start.Do("? UploadManager.previewImage"));
            // Backgrounds and creatures upload through their controller's tap, unlike images and
            // maps, which use the shared upload button.
            start.Do("UIDndBackgroundController.onTapUploadBackgroundFile()");
            Assert.True(PlayerLoop.RunUntil(() => UIDndBackgroundController.instance.customBGContainer.childCount == 1, 5));

            start.Do("UIDndImagesController.showUploadCustomBGWindow(true)");
            Upload(start, File("torch.gif"));
            Assert.True(PlayerLoop.RunUntil(() => UIDndImagesController.instance.dmImagesContainer.childCount == 1, 5));
            // The GIF row is marked as animated from the picked file's type.
            Assert.True(UIDndImagesController.instance.dmImagesContainer.GetChild(0).GetComponent<CustomImagePanel>().isGif);

            start.Do("UIDnd2DCreaturesController.showUploadCustomCreatureWindow(true)");
            start.Do("answer " + File("goblin.png"));
            start.Do("UploadManager.openFile()");
            start.Do("UIDnd2DCreaturesController.onTapUploadBackgroundFile()");
            Assert.True(PlayerLoop.RunUntil(() => UIDnd2DCreaturesController.instance.monster2DGrid.childCount == 1, 5));

            start.Do("UIDndMapController.showUploadCustomMapWindow(true)");
            Upload(start, File("cave.png"));
            Assert.True(PlayerLoop.RunUntil(() => UIDndMapController.instance.customMapContainer.childCount == 1, 5));

            Media background = Assert.Single(Library("background"));
            Assert.EndsWith(".png", background.url);
            // The uppercase file name still uploads as PNG content, and its bytes come back
            // unchanged.
            Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(files, "CASTLE.PNG")), Served(background.url));
            // Each category lists exactly one item, so no upload appears in another category's
            // list.
            Assert.EndsWith(".gif", Assert.Single(Library("image")).url);
            Assert.Single(Library("creature"));
            Assert.Single(Library("map"));
        }

        [Fact]
        public void AWrongExtensionOrAMissingMusicTitleKeepsTheUploadButtonOff()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndAudioController.showUploadCustomAudioWindow()");
            start.Do("answer " + File("notes.txt"));
            start.Do("UploadManager.openFile()");
            // In audio mode a text file is rejected with this message and the button stays off.
            Assert.Equal("Invalid audio file! Only mp3 or wav files work", start.Do("? UploadManager.fileLocationText"));
            Assert.Equal("False", start.Do("? UploadManager.uploadMediaButton.interactable"));

            start.Do("answer " + File("beep.wav"));
            start.Do("UploadManager.openFile()");
            // A valid WAV alone does not enable upload; music also needs a title.
            Assert.Equal("False", start.Do("? UploadManager.uploadMediaButton.interactable"));
            start.Do("UploadManager.customMediaTitleInputField = Tune");
            Assert.Equal("True", start.Do("? UploadManager.uploadMediaButton.interactable"));
            // Clearing the title turns the button off again, so the check runs on every change of
            // the field, not only once.
            start.Do("UploadManager.customMediaTitleInputField = ");
            Assert.Equal("False", start.Do("? UploadManager.uploadMediaButton.interactable"));

            // The same WAV is rejected once the map window is open, so validity follows the open
            // window's media type, not the file alone.
            start.Do("UIDndMapController.showUploadCustomMapWindow(true)");
            start.Do("answer " + File("beep.wav"));
            start.Do("UploadManager.openFile()");
            Assert.Equal("Invalid image file! Only jpg, gif, or png files work", start.Do("? UploadManager.fileLocationText"));
            Assert.Equal("False", start.Do("? UploadManager.uploadMediaButton.interactable"));
        }

        [Fact]
        public void MusicIsRenamedDeletedAndPickedAndTheLibrarySurvivesARestart()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndAudioController.showUploadCustomAudioWindow()");
            Upload(start, File("one.wav"), "One");
            // The first upload must finish before the window is opened again, or the second pick
            // would land in a window that is still busy.
            start.WaitFor("? UploadManager.uploadingWindow", "False");
            start.Do("UIDndAudioController.showUploadCustomAudioWindow()");
            Upload(start, File("two.wav"), "Two");
            Assert.True(PlayerLoop.RunUntil(() => Rows().Length == 2, 5));

            CustomMedia row = Row(0);
            row.customMediaInputField.text = "Uno";
            // Setting the text alone saves nothing; onEndEditTitle is what sends the new title to
            // the server.
            row.onEndEditTitle(row.customMediaInputField);
            // Library pumps its own frames inside each poll, so every check is a fresh fetch from
            // the server.
            Assert.True(PlayerLoop.RunUntil(() => Library("music").Any(m => m.title == "Uno"), 5));

            // Deleting only opens a confirmation window; removeAudioMedia is the step that removes
            // the item.
            Row(1).onTapDeleteCustomAudio();
            Assert.Equal("True", start.Do("? UploadManager.deleteCustomMediaWindow"));
            start.Do("UploadManager.removeAudioMedia()");
            Assert.Equal("False", start.Do("? UploadManager.deleteCustomMediaWindow"));
            Assert.True(PlayerLoop.RunUntil(() => Library("music").Length == 1, 5));
            // The remaining item's URL is kept to check what picking the row selects after the
            // restart.
            string url = Library("music")[0].url;

            LeaveRoom();
            // Reusing the same data folder makes the new start read the saved state of the first
            // one, so the library has to come back from the server.
            start = new Start("TeltaBex", start.Data);
            start.WaitFor("? UIDndGameController.mainMenu", "True");
            // The media type is set before the list opens, so the music rows are the ones loaded.
            start.Do("UploadManager.setMediaType(music)");
            start.Do("UploadManager.showSelectCustomAudioWindow(true)");
            Assert.True(PlayerLoop.RunUntil(() => Rows().Length == 1, 5));
            Assert.Equal("Uno", Row(0).customMediaInputField.text);
            Row(0).onTapSelectCustomAudio();
            // Picking a row selects that item's URL as the room's music.
            Assert.Equal(url, UIDndPlayerPanelController.instance.musicSelected);
        }

        [Fact]
        public void TheGameMasterPlacesResizesAndDeletesASharedImageAndThePlayerSeesEachChange()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            using Peer peer = Join();
            start.Do("UIDndImagesController.showUploadCustomBGWindow(true)");
            Upload(start, File("door.png"));
            Transform library = UIDndImagesController.instance.dmImagesContainer;
            Assert.True(PlayerLoop.RunUntil(() => library.childCount == 1, 5));
            // The placed texture keeps the source width of 4 pixels.
            Assert.Equal(4, library.GetChild(0).GetComponent<CustomImagePanel>().imageTexture.texture.width);

            library.GetChild(0).GetComponent<CustomImagePanel>().onTapCustomImage();
            Assert.Equal("True", start.Do("? UIDndImagesController.textureFollowMouse"));
            // The texture follows the pointer after the tap, and the click places it into the
            // scene.
            start.Do("key Mouse0");
            // A short wait lets the frame that handles the click run before the scene is read.
            start.Wait(0.1f);
            Transform scene = GreenScreenPlayerController.instance.greenScreenGroup;
            CustomImage image = scene.Cast<Transform>().Single(child => child.tag == "media").GetComponent<CustomImage>();
            Assert.Equal("False", start.Do("? UIDndImagesController.textureFollowMouse"));
            // Width 4 over height 2 gives the aspect ratio of 2.
            Assert.Equal(2f, image.aspctRatio.aspectRatio);
            Assert.NotNull(Shown(peer, "GreenScreenPlayerController.greenScreenGroup.childCount", "1"));

            image.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
            // Setting sizeDelta changes only the local image; onEndDrag is the step that sends the
            // new size to the room.
            image.scaleIcon.GetComponent<ScaleUI>().onEndDrag();
            // The expected text is Vector2's two-decimal string format, as the peer prints it.
            Assert.NotNull(Shown(peer, "GreenScreenPlayerController.greenScreenGroup.GetChild(0).sizeDelta", "(120.00, 120.00)"));

            // Deleting through the network controller removes the image on the player's side too,
            // leaving no child there.
            DndNetworkController.instance.sendEventDeleteImage(image.mediaId);
            Assert.NotNull(Shown(peer, "GreenScreenPlayerController.greenScreenGroup.childCount", "0"));
        }

        [Fact]
        public void TheGameMasterMovesAndRotatesASharedImageThroughItsDragsAndThePlayerSeesEach()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            using Peer peer = Join();
            start.Do("UIDndImagesController.showUploadCustomBGWindow(true)");
            Upload(start, File("door.png"));
            Transform library = UIDndImagesController.instance.dmImagesContainer;
            Assert.True(PlayerLoop.RunUntil(() => library.childCount == 1, 5));
            // The image is placed where the pointer is, here the screen's corner.
            Input.mousePosition = Vector3.zero;
            library.GetChild(0).GetComponent<CustomImagePanel>().onTapCustomImage();
            start.Do("key Mouse0");
            start.Wait(0.1f);
            CustomImage image = GreenScreenPlayerController.instance.greenScreenGroup.Cast<Transform>().Single(child => child.tag == "media").GetComponent<CustomImage>();
            RectTransform placed = image.GetComponent<RectTransform>();
            Vector2 before = placed.anchoredPosition;
            // Selecting the image shows its handles, which the later drag steps rely on.
            image.onTapImageSelection(true);

            // Moving: the image keeps its offset from the pointer and follows it.
            Input.mousePosition = new Vector3(300, 200, 0);
            image.OnBeginDrag();
            // The pointer moves by +100 and +50 between begin and drag, so both coordinates of the
            // image grow.
            Input.mousePosition = new Vector3(400, 250, 0);
            image.OnDrag();
            image.OnEndDrag();
            Assert.True(placed.anchoredPosition.x > before.x && placed.anchoredPosition.y > before.y);
            // The expected text is built from the host's own position, so both sides must show the
            // same value.
            Assert.NotNull(Shown(peer, "GreenScreenPlayerController.greenScreenGroup.GetChild(0).anchoredPosition", placed.anchoredPosition.ToString()));

            // Rotating: the handle turns the image toward the pointer, less 45 degrees.
            RotateUI rotate = image.rotateIcon.GetComponent<RotateUI>();
            Input.mousePosition = new Vector3(600, 250, 0);
            // The handle reads Input.mousePosition, so the event data is passed empty.
            rotate.OnDrag(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            rotate.OnEndDrag();
            float turn = image.transform.localEulerAngles.z;
            Assert.NotEqual(0f, turn);
            // The turn travels with two decimals.
            Assert.NotNull(Shown(peer, "GreenScreenPlayerController.greenScreenGroup.GetChild(0).localEulerAngles.z",
                ((float)Math.Round(turn, 2)).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
