using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using TeltaBex;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The dice rules the roll jobs rest on: the face read from a die's rotation, the dice text sent to
    // the room, and a roll's total with its modifier, advantage and disadvantage.
    [Collection("PlayerLoop")]
    public class DiceTests : IDisposable
    {
        // Each entry turns its face to the top: 1 on top as modelled, 6 underneath.
        static readonly List<Vector3> d6Angles = new List<Vector3>
        {
            new Vector3(0, 0, 0), new Vector3(-90, 0, 0), new Vector3(0, 0, 90),
            new Vector3(0, 0, -90), new Vector3(90, 0, 0), new Vector3(180, 0, 0)
        };

        // The dice fade in coroutines of their own runner, which the player loop's reset leaves running.
        public DiceTests()
        {
            Timing.KillCoroutines();
            PlayerLoop.Reset();
        }

        public void Dispose()
        {
            Timing.KillCoroutines();
            PlayerLoop.Reset();
        }

        [Fact]
        public void TheFaceOnTopComesFromTheRotationWhateverTheHeadingOrASmallTilt()
        {
            foreach (Dice dice in new[] { makeDice(null, "d6", false), makeDice(null, "d20", false) })
            {
                List<Vector3> angles = dice.isD6 ? dice.d6Angles : dice.d20Angles;
                var diceHighlight = dice.GetComponent<DiceHighlight>();
                for (int face = 1; face <= angles.Count; face++)
                {
                    foreach (float heading in new[] { 0f, 73f, 190f })
                    {
                        foreach (float tilt in new[] { 0f, 12f })
                        {
                            dice.transform.rotation = Quaternion.AngleAxis(heading, Vector3.up) * Quaternion.AngleAxis(tilt, Vector3.right) * Quaternion.Euler(angles[face - 1]);
                            Assert.Equal(face, diceHighlight.getDiceNumber());
                        }
                    }
                }
            }

            // A die turned to a value the way the dice above a video are reads that value back.
            Dice d6 = makeDice(null, "d6", false);
            d6.rotateToNum("4");
            Assert.Equal(4, d6.GetComponent<DiceHighlight>().getDiceNumber());
        }

        [Fact]
        public void DiceTextListsTypeAndValueAndSkipsWhatDoesNotParse()
        {
            Assert.Equal(new[] { entry("d20", 17), entry("d6", 3) }, UIDndDiceController.parseDiceResults("d20:17,d6:3"));
            Assert.Equal(new[] { entry("d20", 4) }, UIDndDiceController.parseDiceResults("d20:4,d8,d6:x"));
            Assert.Empty(UIDndDiceController.parseDiceResults(""));
            Assert.Empty(UIDndDiceController.parseDiceResults(null));
        }

        // A sheet row passes its modifier text; the right-click menu sets advantage or disadvantage,
        // which throw two d20 and keep the higher or the lower.
        [Theory]
        [InlineData("sheet", "+3", new[] { 14 }, 17)]
        [InlineData("sheet", "-1", new[] { 14 }, 13)]
        [InlineData("sheet", "abc", new[] { 14 }, 14)]
        [InlineData("advantage", "+2", new[] { 14, 9 }, 16)]
        [InlineData("disadvantage", "+2", new[] { 14, 9 }, 11)]
        public void ARollTotalsItsDiceWithTheModifierAndShowsThemAboveTheLocalVideo(string roll, string modifier, int[] faces, int total)
        {
            UIDndDiceController diceController = loadDiceScene();

            if (roll == "sheet")
            {
                CharacterSavingThrow savingThrow = UnityEngine.Object.FindObjectOfType<CharacterSavingThrow>();
                savingThrow.savingThrowNameInputField.text = "Dexterity";
                savingThrow.savingThrowModifierInputField.text = modifier;
                savingThrow.onTapRollSavingThrow();
            }
            else
            {
                RightClickDiceMenu menu = diceController.diceRightClickMenu;
                menu.rollDiceType = "save";
                menu.saveAbility = "Dexterity";
                menu.saveModifier = modifier;
                if (roll == "advantage")
                {
                    menu.onTapAdvantage();
                }
                else
                {
                    menu.onTapDisadvantage();
                }
            }

            // Once thrown, each die is stopped on its face, as the physics would leave it.
            Dice[] dices = diceController.diceContainer.GetComponentsInChildren<Dice>();
            Assert.Equal(faces.Length, dices.Length);
            Assert.True(PlayerLoop.RunUntil(() => dices.All(d => d.GetComponent<Rigidbody>().velocity != Vector3.zero), 3));
            for (int i = 0; i < dices.Length; i++)
            {
                dices[i].transform.rotation = Quaternion.Euler(dices[i].d20Angles[faces[i] - 1]);
                dices[i].GetComponent<Rigidbody>().Sleep();
            }

            Assert.True(PlayerLoop.RunUntil(() => diceController.diceResultText.text != "", 3));
            Assert.Equal(total.ToString(), diceController.diceResultText.text);

            Transform playerDiceContainer = GreenScreenPlayerController.instance.localVideo.GetComponent<VideoProperty>().playerDiceContainer;
            int[] shown = playerDiceContainer.GetComponentsInChildren<DiceHighlight>().Select(d => d.getDiceNumber()).ToArray();
            Assert.Equal(faces.OrderBy(f => f), shown.OrderBy(f => f));
        }

        static KeyValuePair<string, int> entry(string diceType, int diceValue)
        {
            return new KeyValuePair<string, int>(diceType, diceValue);
        }

        // The controllers a roll goes through, each on its own object as the game's scene has them;
        // the message controller sits with the game controller it reads. The d20 prefabs wait under
        // an inactive object, as prefabs do.
        static UIDndDiceController loadDiceScene()
        {
            UIDndDiceController diceController = null;
            PlayerLoop.Scenes["DiceTests"] = () =>
            {
                var game = new GameObject("game");
                game.AddComponent<UIDndGameController>();
                game.AddComponent<UIDndMessageController>();
                new GameObject("network").AddComponent<DndNetworkController>();
                new GameObject("character").AddComponent<UIDndCharacterController>();
                new GameObject("camera").AddComponent<UIDndCameraController>();
                new GameObject("greenScreen").AddComponent<GreenScreenPlayerController>();
                new GameObject("sheet").AddComponent<CharacterController>();
                new GameObject("savingThrow").AddComponent<CharacterSavingThrow>();
                new GameObject("diceMenu").AddComponent<RightClickDiceMenu>();
                diceController = new GameObject("dice").AddComponent<UIDndDiceController>();

                var prefabs = new GameObject("prefabs");
                prefabs.SetActive(false);
                diceController.d20Prefab = makeDice(prefabs.transform, "d20", false).gameObject;
                diceController.d20UIPrefab = makeDice(prefabs.transform, "d20", true).gameObject;
            };
            PlayerLoop.LoadScene("DiceTests");
            PlayerLoop.Frame();

            TMP_Dropdown diceTypeDropdown = CharacterController.instance.savingThrowDiceTypeDropdown;
            diceTypeDropdown.options = new[] { "d4", "d6", "d8", "d10", "d12", "d20" }.Select(t => new TMP_Dropdown.OptionData(t)).ToList();
            diceTypeDropdown.value = 5;
            return diceController;
        }

        // A die with what Dice looks up on itself. Made inactive, so it is not thrown until cloned.
        static Dice makeDice(Transform parent, string diceType, bool isUI)
        {
            var go = new GameObject(diceType);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
                go.SetActive(true);
            }
            Dice dice = go.AddComponent<Dice>();
            dice.isUI = isUI;
            dice.isD6 = diceType == "d6";
            dice.isD20 = diceType == "d20";
            dice.d6Angles = new List<Vector3>(d6Angles);
            dice.d20Angles = d20Angles();
            go.AddComponent<DiceHighlight>();
            go.AddComponent<DiceStats>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<MeshCollider>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Animator>();
            go.AddComponent<AudioSource>();
            return dice;
        }

        // Face n is the n-th face of an icosahedron; its entry is the rotation that turns that face's
        // normal straight up.
        static List<Vector3> d20Angles()
        {
            float phi = (1 + Mathf.Sqrt(5)) / 2;
            var normals = new List<Vector3>();
            foreach (float x in new[] { -1f, 1f })
            {
                foreach (float y in new[] { -1f, 1f })
                {
                    foreach (float z in new[] { -1f, 1f })
                    {
                        normals.Add(new Vector3(x, y, z));
                    }
                }
            }
            foreach (float a in new[] { -1f, 1f })
            {
                foreach (float b in new[] { -1f, 1f })
                {
                    normals.Add(new Vector3(0, a / phi, b * phi));
                    normals.Add(new Vector3(a / phi, b * phi, 0));
                    normals.Add(new Vector3(a * phi, 0, b / phi));
                }
            }
            return normals.Select(n => Quaternion.FromToRotation(n.normalized, Vector3.up).eulerAngles).ToList();
        }
    }
}
