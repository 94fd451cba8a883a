/*
 * Drives the dice features end to end through a Start session and checks what each action leaves
 * in the scene: thrown Dice under the dice controller's container, chat messages, the result text,
 * dice copies above a video and the combat tracker. Character gives a signed-up session with a
 * sheet named Aria. Settle waits until every thrown die is moving, forces each onto a chosen face
 * and waits for the roll's message. That is how most tests get fixed totals to compare. Coroutines
 * of the Timing runner are killed in the constructor and in Dispose, so effects of one test cannot
 * run into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorreRel;
using MEC;
using TeltaBex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Program.Tests
{
    // The dice jobs from the start: a roll from a sheet row, the right-click dice menu, a roll in a room, the effects of
    // a natural 1 or 20 and clearing the dice. The totals and the face reading themselves are DiceTests'.
    [Collection("PlayerLoop")]
    public class DiceRollTests : RoomTest
    {
        /// <summary>
        /// Sheet commands sent through Start.Do are built by appending a member path to this
        /// prefix, e.g. Sheet + "onTapAddAbility()".
        /// </summary>
        const string Sheet = "CharacterController.";

        // The dice's effects run in their own runner, which outlives a start.
        public DiceRollTests() => Timing.KillCoroutines();

        public override void Dispose()
        {
            base.Dispose();
            // Coroutines are killed after the base teardown, so none left running by the test
            // survives into the next one.
            Timing.KillCoroutines();
        }

        // Signs up and opens a new character, Aria.
        static Start Character()
        {
            // Signing up comes first; the create-character commands below run on the signed-up
            // session.
            Start start = SignUp(new Start("TeltaBex"));
            start.Do("UIDndGameController.onTapCreateCharacter()");
            start.Do("UIDndCharacterController.showAddCharacterWindow(true)");
            start.Do(Sheet + "sheetNameInputField = Aria");
            start.Do(Sheet + "onTapCreateNewCharacter()");
            // The short wait lets the new character be set up before a test works on its sheet.
            start.Wait(0.1f);
            return start;
        }

        /// <summary>
        /// An empty array means no die is currently thrown.
        /// </summary>
        static Dice[] Thrown() => UIDndDiceController.instance.diceContainer.GetComponentsInChildren<Dice>();

        /// <summary>
        /// The container above the local player's video that holds copies of the rolled dice.
        /// </summary>
        static Transform LocalDice() => GreenScreenPlayerController.instance.localVideo.GetComponent<VideoProperty>().playerDiceContainer;

        /// <summary>
        /// Finds any RightClickDiceButton and takes the sibling at the given index under the same
        /// parent, so an index is a position among the dice buttons.
        /// </summary>
        static RightClickDiceButton Button(int index) => UnityEngine.Object.FindObjectOfType<RightClickDiceButton>().transform.parent.GetChild(index).GetComponent<RightClickDiceButton>();

        /// <summary>
        /// A clickCount of 2 stands for a double click.
        /// </summary>
        static PointerEventData Click(PointerEventData.InputButton button, int clickCount = 1) => new PointerEventData(EventSystem.current) { button = button, clickCount = clickCount };

        // Waits for the roll's message in the player's chat, for the given seconds at most.
        static string Message(int count, float seconds = 3)
        {
            Transform messages = UIDndMessageController.instance.playerMessageContainer;
            // The count is cumulative within a test: the second roll of a test waits for two
            // messages and returns the last one.
            Assert.True(PlayerLoop.RunUntil(() => messages.childCount == count, seconds));
            return messages.GetChild(count - 1).GetComponent<TextMeshProUGUI>().text;
        }

        // Once thrown, each die is stopped on its face, as the physics would leave it; gives the roll's message.
        static string Settle(int count, params int[] faces)
        {
            Dice[] dices = Thrown();
            Assert.Equal(faces.Length, dices.Length);
            // Waits until every die has a nonzero velocity, so faces are set only once the throw
            // has begun.
            Assert.True(PlayerLoop.RunUntil(() => dices.All(d => d.GetComponent<Rigidbody>().velocity != Vector3.zero), 3));
            for (int i = 0; i < dices.Length; i++)
            {
                // Single picks the one non-empty angle list, so each die must have angles for
                // exactly one type. Faces are 1-based: face 4 on a d6 uses d6Angles[3].
                List<Vector3> angles = new[] { dices[i].d4Angles, dices[i].d6Angles, dices[i].d8Angles, dices[i].d10Angles, dices[i].d12Angles, dices[i].d20Angles }.Single(a => a.Count > 0);
                dices[i].transform.rotation = Quaternion.Euler(angles[faces[i] - 1]);
                // Sleeping the body stops it, so the die stays on the forced face for the roll to
                // read.
                dices[i].GetComponent<Rigidbody>().Sleep();
            }
            return Message(count);
        }

        [Fact]
        public void AnAbilityRowThrowsTheSheetsDiceWhichSettleAndShowTheirTotalWithTheModifier()
        {
            Start start = Character();
            start.Do(Sheet + "onTapAddAbility()");
            const string ability = Sheet + "abilityContainer.GetChild(0).GetComponent(CharacterAbility).";
            start.Do(ability + "abilityNameInputField = STR");
            start.Do(ability + "abilityModifierInputField = +3");
            start.Do(ability + "onTapRollAbility()");
            Dice dice = Assert.Single(Thrown());
            Assert.True(dice.isD20);

            // Nothing forces this die's face, so the message may take up to 8 seconds. Group 1 is
            // the total and group 2 the die value.
            Match roll = Regex.Match(Message(1, 8), @"^Aria rolled STR check: (\d+) \((\d+) \+3\)$");
            Assert.True(roll.Success);
            int value = int.Parse(roll.Groups[2].Value);
            Assert.InRange(value, 1, 20);
            // The total is the die plus 3: a die of 14 gives 17.
            Assert.Equal((value + 3).ToString(), roll.Groups[1].Value);
            Assert.Equal(roll.Groups[1].Value, start.Do("? UIDndDiceController.diceResultText.text"));
            // The thrown die and its single copy above the local video must both read the face in
            // the message.
            Assert.Equal(value, dice.GetComponent<DiceHighlight>().getDiceNumber());
            Assert.Equal(value, Assert.Single(LocalDice().GetComponentsInChildren<DiceHighlight>(true)).getDiceNumber());
        }

        [Fact]
        public void SaveAndSkillRowsThrowTheirDropdownsDiceAndADoubleClickTakesTheNamedAbilityRowsModifier()
        {
            Start start = Character();
            // Dropdown value 2 throws a d6, as the check below confirms; value 5 for skills throws
            // a d12.
            start.Do(Sheet + "savingThrowDiceTypeDropdown = 2");
            start.Do(Sheet + "onTapAddSavingThrow()");
            CharacterSavingThrow save = CharacterController.instance.savingThrowContainer.GetChild(0).GetComponent<CharacterSavingThrow>();
            save.savingThrowNameInputField.text = "DEX";
            save.savingThrowModifierInputField.text = "-1";
            save.onTapRollSavingThrow();
            Assert.True(Assert.Single(Thrown()).isD6);
            // A face of 4 with the -1 modifier gives a total of 3.
            Assert.Equal("Aria rolled DEX saving throw: 3 (4 -1)", Settle(1, 4));

            start.Do(Sheet + "skillDiceTypeDropdown = 5");
            start.Do(Sheet + "onTapAddSkill()");
            CharacterSkill skill = CharacterController.instance.skillContainer.GetChild(0).GetComponent<CharacterSkill>();
            skill.skillNameInputField.text = "Stealth";
            skill.skillModifierInputField.text = "+5";
            skill.onTapRollSkill();
            Assert.True(Assert.Single(Thrown()).isD12);
            // 12 + 5 = 17; the count is 2 because the save's message is still in the chat.
            Assert.Equal("Aria rolled Stealth check: 17 (12 +5)", Settle(2, 12));

            start.Do(Sheet + "onTapAddAbility()");
            CharacterAbility strength = CharacterController.instance.abilityContainer.GetChild(0).GetComponent<CharacterAbility>();
            strength.abilityNameInputField.text = "STR";
            strength.abilityModifierInputField.text = "+3";
            // The DoubleClick sits on its own object. With isAbilityField set and ability "str",
            // it rolls using the modifier of the sheet row named STR.
            var field = new GameObject("strengthField").AddComponent<DoubleClick>();
            field.isAbilityField = true;
            field.ability = "str";
            field.OnPointerClick(Click(PointerEventData.InputButton.Left));
            // A single left click throws nothing.
            Assert.Empty(Thrown());
            field.OnPointerClick(Click(PointerEventData.InputButton.Left, 2));
            // The message keeps the field's "str" as written: 10 + 3 = 13.
            Assert.Equal("Aria rolled str check: 13 (10 +3)", Settle(3, 10));
        }

        [Fact]
        public void ARightClickOnADiceButtonOpensTheMenuWhichRollsTheAttackWithDisadvantage()
        {
            Start start = SignUp(new Start("TeltaBex"));
            RightClickDiceButton attack = Button(2);
            attack.hitText.text = "+5";
            attack.attackWeapon.text = "Longsword";
            attack.OnPointerClick(Click(PointerEventData.InputButton.Left));
            // A "? " command queries a value, and Do returns its text. The left click leaves the
            // menu closed; only the right click opens it.
            Assert.Equal("False", start.Do("? UIDndDiceController.diceRightClickMenu"));
            attack.OnPointerClick(Click(PointerEventData.InputButton.Right));
            Assert.Equal("True", start.Do("? UIDndDiceController.diceRightClickMenu"));

            start.Do("RightClickDiceMenu.onTapDisadvantage()");
            Assert.Equal("False", start.Do("? UIDndDiceController.diceRightClickMenu"));
            // Disadvantage throws two d20; with faces 9 and 17 the lower, 9, is kept, plus 5 gives
            // 14. Only the start of the message is checked.
            Assert.StartsWith("Rolled Longsword attack with disadvantage: 14 (", Settle(1, 9, 17));
            Assert.Equal("14", start.Do("? UIDndDiceController.diceResultText.text"));
        }

        // Each dice button of the sheet rolls its own roll with the modifier it holds or reads from the sheet.
        [Fact]
        public void EachDiceButtonRollsItsRollWithItsModifier()
        {
            Start start = Character();
            start.Do(Sheet + "onTapAddAbility()");
            start.Do(Sheet + "abilityContainer.GetChild(0).GetComponent(CharacterAbility).abilityNameInputField = STR");
            start.Do(Sheet + "abilityContainer.GetChild(0).GetComponent(CharacterAbility).abilityModifierInputField = +2");
            start.Do(Sheet + "initModifierInputField = 4");
            Button(4).savingThrowModifierText.text = "-1";
            // The skill button reads its modifier from the nested skillModifierText.
            Button(5).transform.Find("bonusSkillButton/skillModifierText").GetComponent<TextMeshProUGUI>().text = "+7";

            // Keys are button indexes. Every die is settled on 10, so each total is 10 plus its
            // modifier: the d20 button adds +0, the STR row +2, the initiative field 4.
            var expected = new Dictionary<int, string>
            {
                { 0, "Aria rolled a d20: 10 (10 +0)" }, { 1, "Aria rolled STR check: 12 (10 +2)" }, { 3, "Aria rolled initiative: 14 (10 +4)" },
                { 4, "Aria rolled DEX saving throw: 9 (10 -1)" }, { 5, "Aria rolled Stealth check: 17 (10 +7)" }
            };
            int count = 0;
            foreach (KeyValuePair<int, string> roll in expected)
            {
                Button(roll.Key).OnPointerClick(Click(PointerEventData.InputButton.Right));
                start.Do("RightClickDiceMenu.onTapRoll()");
                // The pre-increment keeps the message count in step with the chat, which keeps
                // earlier rolls.
                Assert.Equal(roll.Value, Settle(++count, 10));
            }
        }

        [Fact]
        public void InARoomTheRollGoesToTheOthersAboveTheRollersVideoAndInitiativeToTheCombatTracker()
        {
            var start = Host(SignUp(new Start("TeltaBex")));
            using Peer peer = Join();
            // The roller's id is the one user id that is not the local user's; Single fails unless
            // exactly one such id exists.
            string playerId = DndNetworkController.instance.userIds.Single(id => id != Globals.user.userId);
            Assert.True(PlayerLoop.RunUntil(() => FindVideo(playerId) != null, 10));

            // The peer opens the menu on button 3, initiative. Its die falls freely, so the host
            // waits up to 15 seconds for the message.
            peer.Do("UIDndDiceController.positionDiceRightClickMenu(RightClickDiceButton.transform.parent.GetChild(3))");
            peer.Do("RightClickDiceMenu.onTapRoll()");
            Transform messages = UIDndMessageController.instance.dmMessageContainer;
            Assert.True(PlayerLoop.RunUntil(() => messages.childCount == 1, 15));
            Match roll = Regex.Match(messages.GetChild(0).GetComponent<TextMeshProUGUI>().text, @" rolled initiative: (\d+) \((\d+) \+0\)$");
            Assert.True(roll.Success);
            // The host shows the die copy above the roller's video, reading the die value from the
            // message.
            Assert.Equal(int.Parse(roll.Groups[2].Value), Assert.Single(FindVideo(playerId).playerDiceContainer.GetComponentsInChildren<DiceHighlight>()).getDiceNumber());
            CombatPlayer combatPlayer = UIDndCombatController.instance.combatPlayersContainer.GetChild(0).GetComponent<CombatPlayer>();
            Assert.Equal(playerId, combatPlayer.userId);
            // The first combat tracker entry takes the roller's id and the roll's total as
            // initiative.
            Assert.Equal(int.Parse(roll.Groups[1].Value), combatPlayer.initiative);

            string shown = null;
            // Up to five queries, each waiting a second for "= 1", check that the peer too shows
            // one die above the roller's video.
            for (int i = 0; i < 5 && shown == null; i++)
            {
                peer.Do("? VirtualConferenceCall.findVideo(" + playerId + ").playerDiceContainer.childCount");
                shown = peer.WaitForLine("= 1", 1);
            }
            Assert.NotNull(shown);
        }

        /// <summary>
        /// Calls the non-public instance method findVideo by reflection; callers wait until it
        /// returns something other than null.
        /// </summary>
        static VideoProperty FindVideo(string userId) =>
            (VideoProperty)typeof(VirtualConferenceCall).GetMethod("findVideo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(VirtualConferenceCall.instance, new object[] { userId });

        [Fact]
        public void ANaturalTwentyOrOnePlaysItsEffectAndClearingTheDiceRemovesThem()
        {
            // No sign-up is needed here: the dice text is comma-separated "type:value" pairs.
            var start = new Start("TeltaBex");
            start.Wait(0.1f);
            start.Do("UIDndDiceController.generateDiceAnimOnLocalVideo(\"d20:20,d20:1\")");
            start.Wait(0.9f);
            // In the order given, each die's last child is its effect clone: effect20 for the 20
            // and effect01 for the 1.
            Assert.Equal(new[] { "effect20(Clone)", "effect01(Clone)" }, LocalDice().Cast<Transform>().Select(d => d.Cast<Transform>().Last().name));

            start.Do("UIDndDiceController.rollD20()");
            start.Wait(0.5f);
            Assert.Single(Thrown());
            // deleteDices removes the die that rollD20 threw, leaving the container empty.
            start.Do("UIDndDiceController.deleteDices()");
            start.Wait(0.1f);
            Assert.Empty(Thrown());
        }
    }
}
