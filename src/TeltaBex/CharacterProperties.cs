/*
 * Holds one character's sheet data on a component and shows the name, plus a race, class and level
 * line, in two text fields. The nested structs describe that data as plain values.
 * loadCharacterProperties merges a Character into the component's public fields and refreshes the
 * text. Tapping the character calls onTapSelectCharacter, which hands this component to the shared
 * CharacterController, records its id there, hides the selection group and opens the stats
 * category. It then passes name and race on before a network send. Lists are kept by reference, so
 * the component and the Character it came from share the same list objects.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TeltaBex
{
	public class CharacterProperties : MonoBehaviour
	{
		/// <summary>
		/// Flat record of a whole sheet and the only input to loadCharacterProperties. Only this
		/// struct carries [System.Serializable]. Any list or string in it may be null, which the
		/// loader treats as absent.
		/// </summary>
		[System.Serializable]
		public struct Character
		{
			public string CharacterId;
			public string AbilityDiceType;
			public List<Ability> Abilities;
			public int Ac;
			public string CharacterClass;
			public string CharacterName;
			public string CharacterProfileURL;
			public int InitDiceModifier;
			public string InitDiceType;
			public List<Inventory> Inventories;
			public List<InventoryMisc> InventoriesMisc;
			public int Level;
			public List<Prop> Props;
			public string Race;
			public List<SavingThrow> SavingThrows;
			public string SavingThrowDiceType;
			public List<Skill> Skills;
			public string SkillDiceType;
			public List<SpellLevel> SpellLevels;

			/// <summary>
			/// Positional constructor. Assignments run in a different order from the parameters,
			/// but every field is set exactly once.
			/// </summary>
			public Character(string characterId, string abilityDiceType, List<Ability> abilities, int ac,
				string characterClass, string characterName, string characterProfileUrl, int initDiceModifier,
				string initDiceType, List<Inventory> inventories, List<InventoryMisc> inventoriesMisc, int level,
				List<Prop> props, string race, List<SavingThrow> savingThrows, string savingThrowDiceType,
				List<Skill> skills, string skillDiceType, List<SpellLevel> spellLevels)
			{
				CharacterId = characterId;
				Abilities = abilities;
				AbilityDiceType = abilityDiceType;
				Ac = ac;
				CharacterClass = characterClass;
				CharacterName = characterName;
				CharacterProfileURL = characterProfileUrl;
				InitDiceType = initDiceType;
				InitDiceModifier = initDiceModifier;
				Inventories = inventories;
				InventoriesMisc = inventoriesMisc;
				Level = level;
				Props = props;
				Race = race;
				SavingThrows = savingThrows;
				SavingThrowDiceType = savingThrowDiceType;
				Skills = skills;
				SkillDiceType = skillDiceType;
				SpellLevels = spellLevels;
			}
		}

		/// <summary>
		/// One ability's modifier under its id and display name.
		/// </summary>
		public struct Ability
		{
			public string AbilityId;
			public int AbilityModifier;
			public string AbilityName;

			public Ability(string abilityId, int abilityModifier, string abilityName)
			{
				AbilityId = abilityId;
				AbilityModifier = abilityModifier;
				AbilityName = abilityName;
			}
		}
		
		/// <summary>
		/// One item. Hit and damage are each held as text (ability or dice type) plus an integer
		/// offset.
		/// </summary>
		public struct Inventory
		{
			public string InventoryId;
			public string InventoryType;
			public string InventoryName;
			public string InventoryProperty;
			public string HitAbility;
			public int HitModifier;
			public string DamageDiceType;
			public int DamageModifier;

			public Inventory(string inventoryId, string inventoryType, string inventoryName, string inventoryProperty,
				string hitAbility, int hitModifier, string damageDiceType, int damageModifier)
			{
				InventoryId = inventoryId;
				InventoryType = inventoryType;
				InventoryName = inventoryName;
				InventoryProperty = inventoryProperty;
				HitAbility = hitAbility;
				HitModifier = hitModifier;
				DamageDiceType = damageDiceType;
				DamageModifier = damageModifier;
			}
		}
		
		/// <summary>
		/// A named item counted only by MiscQuantity, with no id or dice fields.
		/// </summary>
		public struct InventoryMisc
		{
			public string MiscName;
			public int MiscQuantity;

			public InventoryMisc(string miscName, int miscQuantity)
			{
				MiscName = miscName;
				MiscQuantity = miscQuantity;
			}
		}
		
		/// <summary>
		/// Loaded into a CharacterSavingThrow row, which keeps SavingThrowId and shows the modifier
		/// with a sign.
		/// </summary>
		public struct SavingThrow
		{
			public string SavingThrowId;
			public int SavingThrowModifier;
			public string SavingThrowName;

			public SavingThrow(string savingThrowId, int savingThrowModifier, string savingThrowName)
			{
				SavingThrowId = savingThrowId;
				SavingThrowModifier = savingThrowModifier;
				SavingThrowName = savingThrowName;
			}
		}
		
		/// <summary>
		/// Loaded into a CharacterSkill row. SkillAbility must equal a dropdown option's text to be
		/// selected there, and unlike SavingThrow this struct has no id.
		/// </summary>
		public struct Skill
		{
			public string SkillAbility;
			public int SkillModifier;
			public string SkillName;

			public Skill(string skillAbility, int skillModifier, string skillName)
			{
				SkillAbility = skillAbility;
				SkillModifier = skillModifier;
				SkillName = skillName;
			}
		}
		
		/// <summary>
		/// A named group of spells. CharacterSpellLevel.loadSpellLevel walks Spells and builds one
		/// row per entry.
		/// </summary>
		public struct SpellLevel
		{
			public string LevelGroupName;
			public List<Spell> Spells;

			public SpellLevel(string levelGroupName, List<Spell> spells)
			{
				LevelGroupName = levelGroupName;
				Spells = spells;
			}
		}
		
		/// <summary>
		/// Carried field for field into CharacterSpell, where RemainingLeft and RemainingMax become
		/// text in input fields.
		/// </summary>
		public struct Spell
		{
			public string SpellId;
			public string SpellName;
			public string SpellDescription;
			public string SaveName;
			public string SaveDiceType;
			public int SaveModifier;
			public string DamageName;
			public string DamageDiceType;
			public int DamageModifier;
			public int RemainingLeft;
			public int RemainingMax;

			public Spell(string spellId, string spellName, string spellDescription, string saveName,
				string saveDiceType, int saveModifier, string damageName, string damageDiceType, int damageModifier,
				int remainingLeft, int remainingMax)
			{
				SpellId = spellId;
				SpellName = spellName;
				SpellDescription = spellDescription;
				SaveName = saveName;
				SaveDiceType = saveDiceType;
				SaveModifier = saveModifier;
				DamageName = damageName;
				DamageDiceType = damageDiceType;
				DamageModifier = damageModifier;
				RemainingLeft = remainingLeft;
				RemainingMax = remainingMax;
			}
		}

		/// <summary>
		/// Placement of a named prop: a float scale, an integer rotation and position per axis, and
		/// Color kept as a string.
		/// </summary>
		public struct Prop
		{
			public string PropName;
			public float Scale;
			public int RotX;
			public int RotY;
			public int RotZ;
			public int PosX;
			public int PosY;
			public int PosZ;
			public string Color;
			public Prop(string propName, float scale, int rotX, int rotY, int rotZ, int posX, int posY, int posZ, string color)
			{
				PropName = propName;
				Scale = scale;
				RotX = rotX;
				RotY = rotY;
				RotZ = rotZ;
				PosX = posX;
				PosY = posY;
				PosZ = posZ;
				Color = color;
			}
		}
		
		/// <summary>
		/// Written by loadCharacterProperties: sheetNameText only when the name is non-null,
		/// sheetDescription on every call.
		/// </summary>
		public TextMeshProUGUI sheetNameText, sheetDescription;
		/// <summary>
		/// These defaults stay in place for any field that a loaded Character leaves null or zero.
		/// </summary>
		public string characterId = "";
		public string abilityDiceType = "";
		/// <summary>
		/// Lists start empty, so readers see an empty list rather than null until a load supplies
		/// one.
		/// </summary>
		public List<Ability> abilities = new List<Ability>();
		public string characterClass = "";
		public string characterName = "";
		public string characterProfileURL = "";

		public string initDiceType = "";
		public int initDiceModifier = 0;

		public List<Inventory> inventories = new List<Inventory>();
		public List<InventoryMisc> inventoriesMisc = new List<InventoryMisc>();
		public List<Prop> props = new List<Prop>();
		public int ac = 0;
		
		public int level = 0;
		
		public string race = "";

		public List<SavingThrow> savingThrows = new List<SavingThrow>();
		public string savingThrowDiceType = "";

		public List<Skill> skills = new List<Skill>();
		public string skillDiceType = "";

		public List<SpellLevel> spellLevels = new List<SpellLevel>();

		/// <summary>
		/// Merges rather than replaces. A null string or list, or a zero int, leaves the current
		/// value untouched, so Ac, Level and InitDiceModifier can never be brought back to 0 by
		/// this method. Non-null lists are taken as the same objects, not copied.
		/// </summary>
		public void loadCharacterProperties(Character character)
		{
			if (character.Abilities != null)
				abilities = character.Abilities;
			if (character.AbilityDiceType != null)
				abilityDiceType = character.AbilityDiceType;
			// Zero counts as absent here, so an Ac of 0 keeps the previous armour value.
			if (character.Ac != 0)
				ac = character.Ac;
			// The name label and characterName use the same null check, so they update together.
			if (character.CharacterName != null)
				sheetNameText.text = character.CharacterName;
			if (character.CharacterId != null)
				characterId = character.CharacterId;
			if (character.CharacterClass != null)
				characterClass = character.CharacterClass;
			if (character.CharacterName != null)
				characterName = character.CharacterName;
			if (character.CharacterProfileURL != null)
				characterProfileURL = character.CharacterProfileURL;
			if (character.InitDiceModifier != 0)
				initDiceModifier = character.InitDiceModifier;
			if (character.InitDiceType != null)
				initDiceType = character.InitDiceType;
			if (character.Inventories != null)
				inventories = character.Inventories;
			if (character.InventoriesMisc != null)
				inventoriesMisc = character.InventoriesMisc;
			if (character.Level != 0)
				level = character.Level;
			if (character.Props != null)
				props = character.Props;
			if (character.Race != null)
				race = character.Race;
			if (character.SavingThrowDiceType != null)
				savingThrowDiceType = character.SavingThrowDiceType;
			if (character.SavingThrows != null)
				savingThrows = character.SavingThrows;
			if (character.Skills != null)
				skills = character.Skills;
			if (character.SkillDiceType != null)
				skillDiceType = character.SkillDiceType;
			if (character.SpellLevels != null)
				spellLevels = character.SpellLevels;
			// Race and class are read from the fields after the merge, so values from an earlier
			// load still count. With race "" and class "" the joined " " strips to length 0,
			// giving "level: 0". With race "Elf", class "Wizard" and level 3 the text is "Elf
			// Wizard\nlevel: 3". With only race "Elf" it is "Elf \nlevel: 3", trailing space
			// included.
			if ((race + " " + characterClass).Replace(" ", string.Empty).Length == 0)
				sheetDescription.text = "level: " + level.ToString();
			else
				sheetDescription.text = race + " " + characterClass + "\nlevel: " + level.ToString();
		}

		/// <summary>
		/// The controller's input fields are filled from this component before currentCharacterId
		/// is set. Then the selection group is hidden and stats is opened, and setValues runs last.
		/// </summary>
		public void onTapSelectCharacter()
		{
			CharacterController.instance.loadInputFields(this);
			CharacterController.instance.currentCharacterId = characterId;
			CharacterController.instance.characterSelectionGroup.SetActive(false);
			UIDndCharacterController.instance.onTapCategory("stats");
			setValues();
		}

		/// <summary>
		/// The name and race are handed to the UI controller before the network send is triggered.
		/// </summary>
		private void setValues()
		{
			UIDndCharacterController.instance.characterName = characterName;
			UIDndCharacterController.instance.race = race;
			DndNetworkController.instance.sendCharacterProperty();
		}
	}
}
