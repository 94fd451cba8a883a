using System.Collections.Generic;
using TeltaBex;
using Xunit;

namespace Program.Tests
{
    // The character sheets: the saved list, creating, opening, editing the fields and rows, deleting, and a restart.
    [Collection("PlayerLoop")]
    public class CharacterSheetTests
    {
        /// <summary>
        /// Command prefixes, each ending in a dot so that a field or method name can be appended.
        /// Ability, Level and Misc point at the first row (child 0) of their container, through the
        /// row's component.
        /// </summary>
        const string Sheet = "CharacterController.";
        const string Ability = Sheet + "abilityContainer.GetChild(0).GetComponent(CharacterAbility).";
        const string Level = Sheet + "spellLevelsContainer.GetChild(0).GetComponent(CharacterSpellLevel).";
        const string Inventory = "UIDndInventoryController.";
        const string Misc = Inventory + "inventoryMiscContainer.GetChild(0).GetComponent(CharacterInventoryMisc).";

        /// <summary>
        /// The index-th row of the saved-characters list on the selection screen. For example,
        /// Row(1) gives
        /// "CharacterController.characterContainer.GetChild(1).GetComponent(CharacterProperties).".
        /// </summary>
        static string Row(int index) => Sheet + "characterContainer.GetChild(" + index + ").GetComponent(CharacterProperties).";

        // Signs up and goes to the character screen.
        static Start CharacterScreen(string email)
        {
            // The sign-up buttons are used only once the splash screen has gone. The value WaitFor
            // returns for the main menu is asserted, so a menu that never appears fails the test
            // here rather than later.
            var start = new Start("TeltaBex");
            start.WaitFor("? TalmeRixAuth.splashScreenCanvas", "False");
            start.Do("TalmeRixAuth.onTapShowSignUp()");
            start.Do("TalmeRixAuth.signUpEmailInputField = " + email);
            start.Do("TalmeRixAuth.signUpPasswordInputField = secret123");
            start.Do("TalmeRixAuth.onTapEmailSignUp()");
            Assert.Equal("True", start.WaitFor("? UIDndGameController.mainMenu", "True"));
            start.Do("UIDndGameController.onTapCreateCharacter()");
            return start;
        }

        static void Create(Start start, string name)
        {
            // The add-character window is opened first, and the sheet name is set before
            // onTapCreateNewCharacter; without a name the window stays open, as the first test
            // shows. The short wait lets the new sheet open before the next command.
            start.Do("UIDndCharacterController.showAddCharacterWindow(true)");
            start.Do(Sheet + "sheetNameInputField = " + name);
            start.Do(Sheet + "onTapCreateNewCharacter()");
            start.Wait(0.1f);
        }

        static void Back(Start start)
        {
            // Returns from an open sheet to the list; the wait lets the list rebuild before rows
            // are read by index.
            start.Do(Sheet + "onTapBack()");
            start.Wait(0.1f);
        }

        /// <summary>
        /// Reads the key the game saves its characters under. ES3.Load throws KeyNotFoundException
        /// while nothing is saved under it, so this is called only after a character exists.
        /// </summary>
        static List<CharacterProperties.Character> Saved() => ES3.Load<List<CharacterProperties.Character>>("_savedCharacters");

        [Fact]
        public void ASheetNameIsNeededToCreateACharacterWhichOpens()
        {
            Start start = CharacterScreen("sheet-create@example.com");
            // Creating without a sheet name must leave the window open and add no row.
            start.Do("UIDndCharacterController.showAddCharacterWindow(true)");
            start.Do(Sheet + "onTapCreateNewCharacter()");
            Assert.Equal("True", start.Do("? UIDndCharacterController.addCharacterWindow"));
            Assert.Equal("0", start.Do("? " + Sheet + "characterContainer.childCount"));

            Create(start, "Aria");
            Assert.Equal("False", start.Do("? UIDndCharacterController.addCharacterWindow"));
            Assert.Equal("False", start.Do("? " + Sheet + "characterSelectionGroup"));
            Assert.Equal("True", start.Do("? UIDndCharacterController.statGroup"));
            Assert.Equal("Aria", start.Do("? " + Sheet + "characterNameInputField"));
            Assert.Equal("Aria", start.Do("? UIDndCharacterController.characterName"));
            // The open sheet's id must equal the id saved for the single character.
            Assert.Equal(start.Do("? " + Sheet + "currentCharacterId"), Assert.Single(Saved()).CharacterId);
        }

        [Fact]
        public void TheSavedCharactersAreListedAndOpenAfterARestart()
        {
            Start start = CharacterScreen("sheet-restart@example.com");
            Create(start, "Aria");
            start.Do(Sheet + "classInputField = Wizard");
            start.Do(Sheet + "raceInputField = Elf");
            start.Do(Sheet + "levelInputField = 3");
            start.Do(Sheet + "acInputField = 12");
            start.Do(Sheet + "initModifierInputField = 2");
            start.Do(Sheet + "saveCharacterPropertiesOnEdit()");
            start.Do(Sheet + "onTapAddAbility()");
            start.Do(Ability + "abilityNameInputField = STR");
            start.Do(Ability + "abilityModifierInputField = -1");
            start.Do(Ability + "onEndEdit()");
            Back(start);
            Create(start, "Brom");

            // A new Start over start.Data is the restart: the game runs again on the first run's
            // data. The user is expected to stay signed in, since the main menu is awaited without
            // signing up.
            start = new Start("TeltaBex", start.Data);
            start.WaitFor("? UIDndGameController.mainMenu", "True");
            start.Do("UIDndGameController.onTapCreateCharacter()");
            Assert.Equal("2", start.Do("? " + Sheet + "characterContainer.childCount"));
            Assert.Equal("Aria", start.Do("? " + Row(0) + "sheetNameText"));
            // A row's description joins race and class, then puts the level on a new line. Brom,
            // never edited, shows only "level: 0".
            Assert.Equal("Elf Wizard\nlevel: 3", start.Do("? " + Row(0) + "sheetDescription"));
            Assert.Equal("level: 0", start.Do("? " + Row(1) + "sheetDescription"));

            start.Do(Row(0) + "onTapSelectCharacter()");
            Assert.Equal("False", start.Do("? " + Sheet + "characterSelectionGroup"));
            Assert.Equal("Wizard", start.Do("? " + Sheet + "classInputField"));
            Assert.Equal("Elf", start.Do("? " + Sheet + "raceInputField"));
            Assert.Equal("3", start.Do("? " + Sheet + "levelInputField"));
            Assert.Equal("12", start.Do("? " + Sheet + "acInputField"));
            // The initiative modifier 2 was typed without a sign and reads back as "+2".
            Assert.Equal("+2", start.Do("? " + Sheet + "initModifierInputField"));
            Assert.Equal("STR", start.Do("? " + Ability + "abilityNameInputField"));
            Assert.Equal("-1", start.Do("? " + Ability + "abilityModifierInputField"));

            // A class saved, then cleared, is saved cleared.
            start.Do(Sheet + "classInputField = Bard");
            start.Do(Sheet + "saveCharacterPropertiesOnEdit()");
            start.Do(Sheet + "classInputField = ");
            start.Do(Sheet + "saveCharacterPropertiesOnEdit()");
            Back(start);
            start.Do(Row(0) + "onTapSelectCharacter()");
            // Reopening from the list reads the sheet again, so an empty field shows the cleared
            // class was what got saved.
            Assert.Equal("", start.Do("? " + Sheet + "classInputField"));
        }

        [Fact]
        public void OpeningACharacterInARoomTellsTheRoomItsNameAndRace()
        {
            // master hosts the room in a second game run and is disposed when the test ends. "wait
            // 4" gives it time to start before signing up.
            using var master = new Peer("TeltaBex");
            master.Do("wait 4");
            master.Do("TalmeRixAuth.onTapShowSignUp()");
            master.Do("TalmeRixAuth.signUpEmailInputField = sheet-master@example.com");
            master.Do("TalmeRixAuth.signUpPasswordInputField = secret123");
            master.Do("TalmeRixAuth.onTapEmailSignUp()");
            master.Do("wait 2");
            master.Do("UIDndGameController.onTapHostOrJoinButton(true)");
            master.Do("UIDndGameController.dungeonMasterNameInputField = Gm");
            master.Do("UIDndGameController.onTapEnterServer()");
            master.Do("wait 2");
            // The answer to this query comes back later as a line beginning with "= ". WaitForLine
            // finds it, and Substring(2) strips those two characters to leave the room code.
            master.Do("? DndNetworkController.roomCode");

            Start start = CharacterScreen("sheet-room@example.com");
            Create(start, "Aria");
            start.Do(Sheet + "raceInputField = Elf");
            start.Do(Sheet + "saveCharacterPropertiesOnEdit()");
            Back(start);
            // The player leaves for the main menu, then joins as a player (false) with the host's
            // code.
            start.Do("UIDndGameController.onTapBackToMainMenu()");
            string code = master.WaitForLine("= ", 20).Substring(2);
            start.Do("UIDndGameController.onTapHostOrJoinButton(false)");
            start.Do("UIDndGameController.playerRoomCodeInputField = " + code);
            start.Do("UIDndGameController.onTapEnterServer()");
            // The host must see the player's join before the sheet is opened, so the
            // characterProperty line that follows comes from opening it.
            master.WaitForLine("\"state\":\"join\",\"isDM\":false");

            start.Do(Row(0) + "onTapSelectCharacter()");
            // The host's line must carry the sheet's name and race, and the room code as
            // channelId.
            string told = master.WaitForLine("\"state\":\"characterProperty\"");
            Assert.Contains("\"characterName\":\"Aria\"", told);
            Assert.Contains("\"characterRace\":\"Elf\"", told);
            Assert.Contains("\"channelId\":\"" + code + "\"", told);
        }

        [Fact]
        public void EditsAreSavedAndTheLastEditedCharacterComesFirst()
        {
            Start start = CharacterScreen("sheet-edit@example.com");
            Create(start, "Aria");
            Back(start);
            Create(start, "Brom");
            Back(start);
            // With no edits since they were made, Aria (created first) is row 0 and Brom is row 1.
            Assert.Equal("Aria", start.Do("? " + Row(0) + "characterName"));

            start.Do(Row(1) + "onTapSelectCharacter()");
            start.Do(Sheet + "characterNameInputField = Bromwell");
            // onDeselectCharacterName carries the typed name into the sheet, which the
            // controller's characterName then shows.
            start.Do(Sheet + "onDeselectCharacterName()");
            start.Do(Sheet + "acInputField = 15");
            // "+3" is taken as the number 3, as the saved InitDiceModifier shows below.
            start.Do(Sheet + "initModifierInputField = +3");
            start.Do(Sheet + "saveCharacterPropertiesOnEdit()");
            Assert.Equal("Bromwell", start.Do("? UIDndCharacterController.characterName"));
            Back(start);
            Assert.Equal("Bromwell", start.Do("? " + Row(0) + "sheetNameText"));
            Assert.Equal("Aria", start.Do("? " + Row(1) + "characterName"));
            CharacterProperties.Character saved = Saved()[0];
            // Saved()[0] is now Brom: the last edited character comes first both in the list on
            // screen and in the saved list.
            Assert.Equal(("Bromwell", 15, 3), (saved.CharacterName, saved.Ac, saved.InitDiceModifier));
        }

        [Fact]
        public void AbilitySavingThrowAndSkillRowsAreAddedEditedAndDeleted()
        {
            Start start = CharacterScreen("sheet-rows@example.com");
            Create(start, "Aria");
            start.Do(Sheet + "onTapAddAbility()");
            start.Do(Ability + "abilityNameInputField = DEX");
            start.Do(Ability + "abilityModifierInputField = +3");
            start.Do(Ability + "onEndEdit()");
            start.Do(Sheet + "onTapAddSavingThrow()");
            const string savingThrow = Sheet + "savingThrowContainer.GetChild(0).GetComponent(CharacterSavingThrow).";
            start.Do(savingThrow + "savingThrowNameInputField = WIS");
            // A modifier that is not a number ("two") is saved as 0, as asserted below.
            start.Do(savingThrow + "savingThrowModifierInputField = two");
            start.Do(savingThrow + "onEndEdit()");
            start.Do(Sheet + "onTapAddSkill()");
            start.Do(Sheet + "onTapAddSkill()");
            // Two skills are added and only the second (child 1) is filled in; deleting the empty
            // first one leaves exactly one row.
            const string skill = Sheet + "skillContainer.GetChild(1).GetComponent(CharacterSkill).";
            start.Do(skill + "skillNameInputField = Stealth");
            start.Do(skill + "skillModifierInputField = 4");
            // Option 1 of the ability dropdown is saved as "DEX", as asserted below.
            start.Do(skill + "skillAbilityDropdown = 1");
            start.Do(skill + "onEndEdit()");
            start.Do(Sheet + "skillContainer.GetChild(0).GetComponent(CharacterSkill).onTapDelete()");
            Assert.Equal("1", start.Do("? " + Sheet + "skillContainer.childCount"));

            CharacterProperties.Character saved = Saved()[0];
            Assert.Equal(("DEX", 3), (saved.Abilities[0].AbilityName, saved.Abilities[0].AbilityModifier));
            Assert.Equal(("WIS", 0), (saved.SavingThrows[0].SavingThrowName, saved.SavingThrows[0].SavingThrowModifier));
            CharacterProperties.Skill kept = Assert.Single(saved.Skills);
            Assert.Equal(("Stealth", 4, "DEX"), (kept.SkillName, kept.SkillModifier, kept.SkillAbility));

            // Deleting the ability row also removes it from the save.
            start.Do(Ability + "onTapDelete()");
            Assert.Empty(Saved()[0].Abilities);
        }

        [Fact]
        public void SpellLevelsAndSpellsAreAddedEditedAndDeleted()
        {
            Start start = CharacterScreen("sheet-spells@example.com");
            Create(start, "Aria");
            start.Do(Sheet + "onTapAddSpellLevel()");
            start.Do(Level + "levelGroupNameInputField = Level 1");
            start.Do(Level + "onEndEdit()");
            start.Do(Level + "onTapAddSpell()");
            // Adding a spell to a level opens the spells window titled with that level's name.
            Assert.Equal("Level 1", start.Do("? UIDndSpellsController.levelNameText"));
            start.Do("UIDndSpellsController.spellNameInputField = Magic Missile");
            // Option 1 of the damage dice dropdown is saved as "d4", as asserted below.
            start.Do("UIDndSpellsController.damageDiceTypeDropdown = 1");
            start.Do("UIDndSpellsController.remainingMaxInputField = 3");
            start.Do("UIDndSpellsController.onTapDone()");
            Assert.Equal("False", start.Do("? UIDndSpellsController.addRemoveSpellWindow"));

            const string spell = Level + "spellsContainer.GetChild(0).GetComponent(CharacterSpell).";
            // Editing reopens the window filled from the spell. Done then replaces the spell
            // rather than adding a second one, as the Single checks show.
            start.Do(spell + "onTapEdit()");
            Assert.Equal("Magic Missile", start.Do("? UIDndSpellsController.spellNameInputField"));
            start.Do("UIDndSpellsController.spellNameInputField = Fire Bolt");
            start.Do("UIDndSpellsController.onTapDone()");
            CharacterProperties.Spell saved = Assert.Single(Assert.Single(Saved()[0].SpellLevels).Spells);
            Assert.Equal(("Fire Bolt", "d4", 3), (saved.SpellName, saved.DamageDiceType, saved.RemainingMax));

            start.Do(spell + "onTapEdit()");
            start.Do("UIDndSpellsController.onTapDelete()");
            Assert.Empty(Saved()[0].SpellLevels[0].Spells);

            // Deleting a level takes two steps, the warning and then the confirm; the test waits
            // for the warning to close rather than reading it at once.
            start.Do(Level + "onTapShowDeleteSpellLevelWarning()");
            Assert.Equal("True", start.Do("? UIDndSpellsController.deleteSpellLevelWarning"));
            start.Do("UIDndSpellsController.onTapConfirmDeleteSpellLevel()");
            Assert.Equal("False", start.WaitFor("? UIDndSpellsController.deleteSpellLevelWarning", "False"));
            Assert.Empty(Saved()[0].SpellLevels);
        }

        [Fact]
        public void ArmorMagicalItemsWeaponsAndMiscItemsAreAddedEditedAndDeleted()
        {
            Start start = CharacterScreen("sheet-inventory@example.com");
            Create(start, "Aria");
            // All three kinds go through the same add form, each named after its kind with a hit
            // modifier of 5.
            foreach (string type in new[] { "weapon", "armor", "magicalItem" })
            {
                start.Do(Inventory + "onTapAddInventory(" + type + ")");
                start.Do(Inventory + "inventoryNameInputField = " + type + " item");
                start.Do(Inventory + "hitModifierInputField = 5");
                start.Do(Inventory + "onTapDone()");
            }
            start.Do(Inventory + "weaponContainer.GetChild(0).GetComponent(CharacterInventory).onTapEdit()");
            Assert.Equal("weapon item", start.Do("? " + Inventory + "inventoryNameInputField"));
            start.Do(Inventory + "inventoryNameInputField = Longsword");
            // Option 3 of the damage dice dropdown is saved as "d8".
            start.Do(Inventory + "damageDiceTypeDropdown = 3");
            start.Do(Inventory + "onTapDone()");
            Assert.Equal("Longsword", start.Do("? " + Inventory + "weaponContainer.GetChild(0).GetComponent(CharacterInventory).inventoryName"));
            start.Do(Inventory + "magicalItemContainer.GetChild(0).GetComponent(CharacterInventory).onTapEdit()");
            // The magical item is deleted from its own edit form, leaving two inventory entries.
            start.Do(Inventory + "onTapDelete()");
            start.Do(Inventory + "onTapAddInventoryMisc()");
            start.Do(Misc + "inventoryMiscNameInputField = Rope");
            start.Do(Misc + "inventoryMiscQuantityInputField = 2");
            // A misc row is saved when its fields are deselected.
            start.Do(Misc + "onDeselect()");

            CharacterProperties.Character saved = Saved()[0];
            // The saved order is armor first, then the edited weapon, even though the weapon was
            // added first.
            Assert.Equal(2, saved.Inventories.Count);
            Assert.Equal(("armor", "armor item", 5), (saved.Inventories[0].InventoryType, saved.Inventories[0].InventoryName, saved.Inventories[0].HitModifier));
            Assert.Equal(("weapon", "Longsword", "d8"), (saved.Inventories[1].InventoryType, saved.Inventories[1].InventoryName, saved.Inventories[1].DamageDiceType));
            Assert.Equal(("Rope", 2), (saved.InventoriesMisc[0].MiscName, saved.InventoriesMisc[0].MiscQuantity));
        }

        [Fact]
        public void ANewCharacterDoesNotShareTheMiscItemsOfTheOneOpenedBefore()
        {
            Start start = CharacterScreen("sheet-misc@example.com");
            Create(start, "Aria");
            start.Do(Inventory + "onTapAddInventoryMisc()");
            start.Do(Misc + "inventoryMiscNameInputField = Rope");
            start.Do(Misc + "onDeselect()");
            Back(start);
            Create(start, "Brom");
            // The new sheet's misc list must start empty rather than show Aria's Rope.
            Assert.Equal("0", start.Do("? " + Inventory + "inventoryMiscContainer.childCount"));
            start.Do(Inventory + "onTapAddInventoryMisc()");
            start.Do(Misc + "inventoryMiscNameInputField = Torch");
            start.Do(Misc + "onDeselect()");

            List<CharacterProperties.Character> saved = Saved();
            // Brom, edited last, is saved first, and each character keeps only its own misc item.
            Assert.Equal("Torch", Assert.Single(saved[0].InventoriesMisc).MiscName);
            Assert.Equal("Rope", Assert.Single(saved[1].InventoriesMisc).MiscName);
        }

        [Fact]
        public void DeletingACharacterGoesBackToTheList()
        {
            Start start = CharacterScreen("sheet-delete@example.com");
            Create(start, "Aria");
            Back(start);
            Create(start, "Brom");
            // The open sheet is deleted through its confirm window; the wait lets the list
            // rebuild.
            start.Do(Sheet + "showDeleteCharacterWindow(true)");
            start.Do(Sheet + "onTapDeleteCharacter()");
            start.Wait(0.1f);
            Assert.Equal("False", start.Do("? " + Sheet + "deleteCharacterWindow"));
            Assert.Equal("True", start.Do("? " + Sheet + "characterSelectionGroup"));
            Assert.Equal("1", start.Do("? " + Sheet + "characterContainer.childCount"));
            // Only Brom, the sheet that was open, is removed; Aria stays on the list and in the
            // save.
            Assert.Equal("Aria", start.Do("? " + Row(0) + "characterName"));
            Assert.Equal("Aria", Assert.Single(Saved()).CharacterName);
        }
    }
}
