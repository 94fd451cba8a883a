/*
 * Drives the costume screens through text commands on a Start, which sign up, may host a room, set
 * fields, call controller methods or click grid entries. A short Wait follows taps whose effects
 * land on later frames. Results are read back from the controllers' instances and from ES3 keys.
 * To cover what a later session loads, a test calls Dispose and signs up again with the earlier
 * Start's Data. Rows and Worn are the shared readers for the listed NPCs and the props on the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorreRel;
using TeltaBex;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Program.Tests
{
    // Costumes from the start: the game master's NPCs made of props, listed, worn, edited and deleted; a player's own
    // props kept with the player's character.
    [Collection("PlayerLoop")]
    public class CostumeTests : RoomTest
    {
        // The NPC rows of the game master's list, the add button left out.
        static List<RightClickNPCSelectionButton> Rows() => UIDndNPCController.instance.dmNPCContainer.Cast<Transform>()
            .Where(row => row.name != "addNPCButton").Select(row => row.GetComponent<RightClickNPCSelectionButton>()).ToList();

        /// <summary>
        /// Reads the UIDndPropController field named by prop through reflection, so the name must
        /// match a public field holding the prop's object; a wrong name makes GetField return null
        /// and the call throw. It checks activeSelf, so a prop whose parent is hidden still counts
        /// as worn.
        /// </summary>
        static bool Worn(string prop) => ((GameObject)typeof(UIDndPropController).GetField(prop).GetValue(UIDndPropController.instance)).activeSelf;

        [Fact]
        public void AnNPCIsCreatedListedWornEditedAndDeleted()
        {
            // Host is wrapped around SignUp, so this player runs the room and gets the game
            // master's NPC list that Rows reads.
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndNPCController.showAddDmNPCWindow(true)");
            start.Do("UIDndNPCController.customNPCNameInputField = Innkeeper");
            start.Do("click UIDndPropController.dmHatGrid.transform.Find(crown).gameObject");
            start.Do("click UIDndPropController.dmBodyGrid.transform.Find(ironArmor).gameObject");
            start.Do("UIDndPropController.dmScaleSlider.value = 1.4");
            start.Do("UIDndPropController.onChangePropScaleSlider()");
            start.Do("UIDndPropController.onReleaseScaleslider()");
            start.Do("UIDndPropController.onTapPropColor(red)");
            start.Do("UIDndNPCController.onTapAddDmNPC()");
            // The window's closing and the new row appear only after the tap has been processed on
            // later frames.
            start.Wait(0.1f);
            Assert.False(UIDndNPCController.instance.addDmNpcWindow.activeSelf);
            // Once saved, the props ticked for the NPC are taken off the model the window was
            // dressing.
            Assert.False(Worn("crown"));
            RightClickNPCSelectionButton row = Assert.Single(Rows());
            Assert.Equal("Innkeeper", row.npcSelectionNPCTitle.text);
            // The saved order puts the armour before the crown, although the crown was clicked
            // first.
            Assert.Equal(new[] { "ironArmor", "crown" }, row.dmProps.Select(prop => prop.PropName));

            // Picked, then applied to the game master's own panel: the costume shows on the game master's camera.
            row.onClickNPCSelectionButton();
            // The first child of playersContainer is the game master's own panel here. Applying
            // with the environments category puts the picked NPC's costume on that camera.
            start.Do("DndNetworkController.playersContainer.GetChild(0).GetComponent(PlayerPanelSelection).onTapPlayerPanel()");
            start.Do("UIDndPlayerPanelController.onTapCategory(environments)");
            start.Do("UIDndPlayerPanelController.onTapApply()");
            start.Wait(0.1f);
            Assert.True(Worn("crown") && Worn("ironArmor"));
            // The 1.4 given to the slider before the save comes back as the armour's scale,
            // checked to three decimals.
            Assert.Equal(1.4f, UIDndPropController.instance.ironArmor.transform.localScale.x, 3);
            // The material holds a Color; casting it to Color32 turns it back into bytes, so it
            // compares exactly with the palette's red.
            Assert.Equal(UIDndPropController.instance.red, (Color32)UIDndPropController.instance.ironArmor.GetComponent<MeshRenderer>().material.GetColor("_Color"));

            // The saved NPC is listed when the next game-master game starts.
            Dispose();
            // Passing the earlier Data keeps the saved keys, so the new session builds its list
            // from the Innkeeper save.
            start = Host(SignUp(new Start("TeltaBex", start.Data)));
            Assert.Equal("Innkeeper", Assert.Single(Rows()).npcSelectionNPCTitle.text);
        }

        [Fact]
        public void AnEditedNPCReplacesItsSaveAndADeletedOneLeavesTheList()
        {
            Start start = Host(SignUp(new Start("TeltaBex")));
            start.Do("UIDndNPCController.showAddDmNPCWindow(true)");
            start.Do("UIDndNPCController.customNPCNameInputField = Guard");
            start.Do("click UIDndPropController.dmHatGrid.transform.Find(knightHelmet).gameObject");
            start.Do("click UIDndPropController.dmFaceGrid.transform.Find(beard).gameObject");
            start.Do("UIDndNPCController.onTapAddDmNPC()");
            start.Wait(0.1f);

            // A right click opens the row's menu; its edit reopens the window with the NPC's name and props ticked.
            Rows()[0].OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            Assert.True(UIDndNPCController.instance.rightClickNPCMenu.activeSelf);
            start.Do("RightClickNPCMenu.onTapEdit()");
            start.Wait(0.1f);
            Assert.True(UIDndNPCController.instance.addDmNpcWindow.activeSelf);
            // A command starting with "?" returns the named value instead of setting it, here the
            // name field's text.
            Assert.Equal("Guard", start.Do("? UIDndNPCController.customNPCNameInputField"));
            Assert.True(Worn("knightHelmet") && Worn("beard"));
            start.Do("UIDndNPCController.customNPCNameInputField = Captain");
            // Clicking the ticked beard again unticks it, leaving only the helmet for the save.
            start.Do("click UIDndPropController.dmFaceGrid.transform.Find(beard).gameObject");
            start.Do("UIDndNPCController.onTapAddDmNPC()");
            start.Wait(0.1f);
            RightClickNPCSelectionButton row = Assert.Single(Rows());
            Assert.Equal(("Captain", "knightHelmet"), (row.npcSelectionNPCTitle.text, Assert.Single(row.dmProps).PropName));
            // Saving the edited NPC under a new name replaces its entry: the name list holds only
            // the new key, and the old key is gone, so an edit never leaves two NPCs.
            Assert.Equal(new[] { "_dmNpcCaptain" }, ES3.Load<List<string>>("_savedNPCNames"));
            Assert.False(ES3.KeyExists("_dmNpcGuard"));

            row.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            start.Do("RightClickNPCMenu.onTapDelete()");
            start.Wait(0.1f);
            Assert.Empty(Rows());
            // Deleting removes both the row and the NPC's saved key.
            Assert.False(ES3.KeyExists("_dmNpcCaptain"));
        }

        [Fact]
        public void APlayersPropsAreKeptWithTheCharacterAndWornWhenItIsOpened()
        {
            // Without Host the player joins an empty room, so props are kept with the character
            // instead of being made into NPCs.
            Start start = SignUp(new Start("TeltaBex"));
            start.Do("UIDndGameController.onTapJoinEmptyRoom()");
            start.Do("UIDndCharacterController.showAddCharacterWindow(true)");
            start.Do("CharacterController.sheetNameInputField = Aria");
            start.Do("CharacterController.onTapCreateNewCharacter()");
            start.Wait(0.1f);
            start.Do("UIDndPropController.showPropGroup(race)");
            // A race prop swaps the head: the orc head is worn and the character's face mesh is
            // hidden. A second click of the same entry takes it off.
            start.Do("click UIDndPropController.raceCategoryGrid.Find(orc).gameObject");
            Assert.True(UIDndPropController.instance.orcHead.activeSelf);
            Assert.False(UIDndCharacterController.instance.facemesh.activeSelf);
            start.Do("click UIDndPropController.raceCategoryGrid.Find(orc).gameObject");
            Assert.False(UIDndPropController.instance.orcHead.activeSelf);
            start.Do("UIDndPropController.showPropGroup(body)");
            start.Do("click UIDndPropController.bodyCategoryGrid.Find(leatherArmor).gameObject");
            start.Do("UIDndPropController.onTapPropColor(blue)");
            start.Wait(0.1f);
            start.Do("click UIDndPropController.hatCategoryGrid.Find(witchHat).gameObject");
            start.Do("UIDndPropController.yPosSlider.value = 60");
            start.Do("UIDndPropController.onChangePropYPosSlider()");
            start.Do("UIDndPropController.onReleaseYPosSlider()");
            start.Wait(0.1f);
            // With the orc taken off, the armour sits at index 0 and the hat at 1, so the released
            // slider's height has been saved with the character.
            CharacterProperties.Prop hat = ES3.Load<List<CharacterProperties.Character>>("_savedCharacters")[0].Props[1];
            Assert.Equal(("witchHat", 60), (hat.PropName, hat.PosY));
            start.Do("click UIDndPropController.faceCategoryGrid.Find(beard).gameObject");
            start.Do("click UIDndPropController.faceCategoryGrid.Find(mustache).gameObject");
            start.Do("UIDndPropController.scaleSlider.value = 1.3");
            start.Do("UIDndPropController.onChangePropScaleSlider()");
            // The scale shows on the mustache as the slider changes, before any release.
            Assert.Equal(("mustache", 1.3f), (UIDndPropController.instance.selectedProps[2].PropName, UIDndPropController.instance.mustache.transform.localScale.x));
            // Unticking the beard, still ticked, takes off only the beard.
            start.Do("click UIDndPropController.faceCategoryGrid.Find(beard).gameObject");
            Assert.True(Worn("mustache") && UIDndPropController.instance.selectedProps.Any(prop => prop.PropName == "mustache"));
            // With the camera off the body costume group hides, and the worn armour with it.
            start.Do("UIDndCameraController.enableCamera(false)");
            // The armour's own flag stays on; its hidden parent group is what takes it off screen,
            // which is why activeInHierarchy is read.
            Assert.False(UIDndPropController.instance.leatherArmor.activeInHierarchy);

            // A race entry comes only from saved data; saved first, it keeps the props after it worn.
            List<CharacterProperties.Character> saved = ES3.Load<List<CharacterProperties.Character>>("_savedCharacters");
            // Inserted at index 0, the orc loads before the armour and hat, and the later props
            // must not undo it.
            saved[0].Props.Insert(0, new CharacterProperties.Prop("orc", 1, 0, 0, 0, 0, 0, 0, null));
            ES3.Save("_savedCharacters", saved);

            start = SignUp(new Start("TeltaBex", start.Data));
            start.Do("UIDndGameController.onTapJoinEmptyRoom()");
            // After rejoining, nothing is worn until a character is opened.
            Assert.False(Worn("leatherArmor"));
            start.Do("CharacterController.characterContainer.GetChild(0).GetComponent(CharacterProperties).onTapSelectCharacter()");
            start.Wait(0.1f);
            Assert.True(Worn("orcHead") && Worn("leatherArmor") && Worn("witchHat"));
            Assert.Equal(60f, UIDndPropController.instance.witchHat.transform.localPosition.y);
            Assert.Equal(UIDndPropController.instance.blue, (Color32)UIDndPropController.instance.leatherArmor.GetComponent<MeshRenderer>().material.GetColor("_Color"));
            // The witchHat entry's selection child is shown, so loading a character also ticks its
            // props in the grid.
            Assert.True(UIDndPropController.instance.hatCategoryGrid.Find("witchHat/selection").gameObject.activeSelf);
            // A beard added after the loaded orc keeps the face mesh hidden under the race head.
            start.Do("click UIDndPropController.faceCategoryGrid.Find(beard).gameObject");
            Assert.True(Worn("beard"));
            Assert.False(UIDndCharacterController.instance.facemesh.activeSelf);
        }
    }
}
