/*
 * Keeps two parallel combat lists in step: a narrow list under combatPlayersContainer and a wide
 * list under combatToolbarPlayersContainer. DndConfig.IS_TRANSPARENT_WINDOW picks which
 * description field and NPC input is shown and read. Most mutators walk both containers and match
 * CombatPlayer entries by userId or panelIndex, so an entry reachable from only one list gets only
 * one update. Actions that add or remove entries end by scheduling checkCanDrag, which shows or
 * hides the move icons. Hotkeys are turned off while a text field is open and on again when it
 * closes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace TeltaBex
{
	public class UIDndCombatController : MonoBehaviour
	{
		/// <summary>
		/// Set in Start; any caller that runs before this object's Start sees it null.
		/// </summary>
		public static UIDndCombatController instance;
		public GameObject combatDescription;
		public GameObject combatToolbarDescription;
		public TMP_InputField combatDescriptionText;
		public TMP_InputField combatToolbarDescriptionText;
		public GameObject combatPlayerPrefab;
		public GameObject combatPlayerPrefabWide;
		public Transform combatPlayersContainer;
		public Transform combatToolbarPlayersContainer;
		public GameObject addNpcWindow;
		public GameObject addToolbarNpcWindow;
		public GameObject npcPrefab;
		public GameObject npcPrefabWide;
		public TMP_InputField npcNameInputField;
		public TMP_InputField npcToolbarNameInputField;
		public bool canDrag;
		/// <summary>
		/// Shared counter that links a narrow entry to its wide twin: each create bumps it once,
		/// then gives both clones the same value. clearCombatContainer does not reset it, so
		/// indices keep rising across combats.
		/// </summary>
		private int _combatPanelIndex = 0;
		/// <summary>
		/// Remembered by showCombatDescription and used by fillCombatPanelDescription, so a hide
		/// applies the text to the panel that was last shown.
		/// </summary>
		private int _currentPanelIndex;
		void Start()
		{
			instance = this;
		}

		/// <summary>
		/// Both fields get the same text, so switching window mode while the editor is open still
		/// shows the same description.
		/// </summary>
		public void showCombatDescription(string combatDescriptionTextIn, int panelIndex) {
			_currentPanelIndex = panelIndex;
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				combatToolbarDescription.SetActive(true);
				combatToolbarDescriptionText.Select();
			} else {
				combatDescription.SetActive(true);
				combatDescriptionText.Select();
			}
			combatToolbarDescriptionText.text=combatDescriptionTextIn;
			combatDescriptionText.text=combatDescriptionTextIn;
			StartCoroutine(turnOffHotkeys());

		}
		/// <summary>
		/// Waits for the end of the frame before clearing canHotkey, so the rest of the current
		/// frame still runs with hotkeys on.
		/// </summary>
		private IEnumerator turnOffHotkeys() {
			yield return new WaitForEndOfFrame();
			UIDndHotkeyController.instance.canHotkey=false;
		}
		public void hideCombatDescription() {
			UIDndHotkeyController.instance.canHotkey=true;
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				combatToolbarDescription.SetActive(false);
			} else {
				combatDescription.SetActive(false);				
			}
			// Must run after the panel closes: it reads the visible field and then empties both
			// fields.
			fillCombatPanelDescription();
		}
		/// <summary>
		/// Copies the visible field's text into every entry in either list whose panelIndex equals
		/// _currentPanelIndex. For example, a player created with index 3 has its narrow and wide
		/// entries both updated.
		/// </summary>
		private void fillCombatPanelDescription() {
			string combatDescriptionTextIn = "";
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				combatDescriptionTextIn = combatToolbarDescriptionText.text;
			} else {
				combatDescriptionTextIn = combatDescriptionText.text;				
			}
			foreach(Transform child in combatPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().panelIndex==_currentPanelIndex) {
					child.GetComponent<CombatPlayer>().combatDescription = combatDescriptionTextIn;
				}
			}
			foreach(Transform child in combatToolbarPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().panelIndex==_currentPanelIndex) {
					child.GetComponent<CombatPlayer>().combatDescription = combatDescriptionTextIn;
				}
			}	
			combatDescriptionText.text="";
			combatToolbarDescriptionText.text="";

		}
		/// <summary>
		/// Destroy is deferred until the end of the frame, so childCount still counts these
		/// children until then.
		/// </summary>
		public void clearCombatContainer() {
			foreach(Transform child in combatPlayersContainer) {
				Destroy(child.gameObject);
			}
			foreach(Transform child in combatToolbarPlayersContainer) {
				Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// One bump of _combatPanelIndex covers both clones; the third entry created gets 3 in both
		/// lists.
		/// </summary>
		public void generatePlayerCombatPrefab(string userId, string name, int playerHP, int playerAC) {
			_combatPanelIndex ++;
			GameObject combatPlayerClone = Instantiate(combatPlayerPrefab);
			combatPlayerClone.transform.SetParent(combatPlayersContainer, false);
			combatPlayerClone.GetComponent<CombatPlayer>().setInfo(userId, name, playerHP, playerAC, _combatPanelIndex);

			GameObject combatPlayerToolbarClone = Instantiate(combatPlayerPrefabWide);
			combatPlayerToolbarClone.transform.SetParent(combatToolbarPlayersContainer, false);
			combatPlayerToolbarClone.GetComponent<CombatPlayer>().setInfo(userId, name, playerHP, playerAC, _combatPanelIndex);
		}

		public void removeUserLeaveCombatPrefab(string userId) {
			foreach(Transform child in combatPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userId) {
					Destroy(child.gameObject);
				}
			}
			foreach(Transform child in combatToolbarPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userId) {
					Destroy(child.gameObject);
				}
			}
			// Delayed by 0.25 s so the deferred Destroy calls have run and childCount reflects the
			// removal. Invoke finds the method by its string name, so renaming checkCanDrag breaks
			// this call silently.
			Invoke("checkCanDrag",0.25f);
		}

		/// <summary>
		/// Both windows toggle together whatever the mode, and hotkeys stay off while they are
		/// open.
		/// </summary>
		public void showAddNPCWindow(bool isShow) {
			addNpcWindow.SetActive(isShow);
			addToolbarNpcWindow.SetActive(isShow);
			UIDndHotkeyController.instance.canHotkey=!isShow;
			if (isShow) {
				if (DndConfig.IS_TRANSPARENT_WINDOW) {
					npcToolbarNameInputField.Select();
				} else {
					npcNameInputField.Select();
				}
			}
		}
		/// <summary>
		/// An empty name in the visible field returns early and leaves the window open with hotkeys
		/// still off.
		/// </summary>
		public void onTapAddNpc() {
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				if (npcToolbarNameInputField.text.Length<1) {
					return;
				}
			} else {
				if (npcNameInputField.text.Length<1) {
					return;
				}
			}
			addNpcWindow.SetActive(false);
			addToolbarNpcWindow.SetActive(false);
			UIDndHotkeyController.instance.canHotkey=true;
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				createCombatItem(npcToolbarNameInputField.text);
			} else {
				createCombatItem(npcNameInputField.text);
			}

			npcNameInputField.text="";
			npcToolbarNameInputField.text="";
			Invoke("checkCanDrag",0.25f);
		}
		/// <summary>
		/// NPC entries get a name and panelIndex but no userId, so the userId-based updates below
		/// do not target them unless their userId happens to match.
		/// </summary>
		private void createCombatItem(string npcName) {
			_combatPanelIndex ++;
			GameObject npcCombatItem = Instantiate(npcPrefab);
			npcCombatItem.transform.SetParent(combatPlayersContainer, false);
			npcCombatItem.GetComponent<CombatPlayer>().combatNameInputField.text = npcName;
			npcCombatItem.GetComponent<CombatPlayer>().panelIndex = _combatPanelIndex;

			GameObject npcCombatToolbarItem = Instantiate(npcPrefabWide);
			npcCombatToolbarItem.transform.SetParent(combatToolbarPlayersContainer, false);
			npcCombatToolbarItem.GetComponent<CombatPlayer>().combatNameInputField.text = npcName;
			npcCombatToolbarItem.GetComponent<CombatPlayer>().panelIndex = _combatPanelIndex;			
		}
		/// <summary>
		/// Creates only a narrow-list entry, with no wide twin but a panelIndex of its own, placed at
		/// childPosition among its siblings. The child names "npcInitInputField" and
		/// "npcHPInputfield" must match the prefab exactly, or Find returns null and the text
		/// assignment throws.
		/// </summary>
		public void onDuplicateCombatNPC(string npcNameIn, string initIn, string hpIn, int childPosition) {
			_combatPanelIndex ++;
			GameObject npcCombatItem = Instantiate(npcPrefab);
			npcCombatItem.transform.SetParent(combatPlayersContainer, false);
			npcCombatItem.GetComponent<CombatPlayer>().combatNameInputField.text = npcNameIn;
			npcCombatItem.GetComponent<CombatPlayer>().panelIndex = _combatPanelIndex;
			npcCombatItem.transform.Find("npcInitInputField").GetComponent<TMP_InputField>().text = initIn;
			npcCombatItem.transform.Find("npcHPInputfield").GetComponent<TMP_InputField>().text = hpIn;
			npcCombatItem.transform.SetSiblingIndex(childPosition);
			Invoke("checkCanDrag",0.25f);
		}

		/// <summary>
		/// Updates the name of every entry in either list whose userId matches; more than one match
		/// means each is renamed.
		/// </summary>
		public void adjustPlayerName(string userIdIn, string characterNameIn) {
			foreach(Transform child in combatToolbarPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userIdIn) {
					child.GetComponent<CombatPlayer>().combatNameInputField.text = characterNameIn;
				}
			}
			foreach(Transform child in combatPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userIdIn) {
					child.GetComponent<CombatPlayer>().combatNameInputField.text = characterNameIn;
				}
			}
		}
		/// <summary>
		/// AC goes to a text label and HP to an editable field; both come from the int arguments.
		/// </summary>
		public void playerAdjustAcAndHp(string userIdIn, int ac, int hp) {
			foreach(Transform child in combatToolbarPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userIdIn) {
					child.GetComponent<CombatPlayer>().acText.text = ac.ToString();
					child.GetComponent<CombatPlayer>().hpInputField.text = hp.ToString();
				}
			}
			foreach(Transform child in combatPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userIdIn) {
					child.GetComponent<CombatPlayer>().acText.text = ac.ToString();
					child.GetComponent<CombatPlayer>().hpInputField.text = hp.ToString();
				}
			}
		}
		/// <summary>
		/// Resets only the visible container; the hidden list keeps its initiative values. Edit
		/// permission is turned off for every entry during the reset and back on afterwards.
		/// Entries without an initiative field are skipped.
		/// </summary>
		public void onTapResetInit() {
			if (DndConfig.IS_TRANSPARENT_WINDOW) {
				setIsEditInit(combatToolbarPlayersContainer, false);
				foreach(Transform child in combatToolbarPlayersContainer) {
					if (child.GetComponent<CombatPlayer>().initiativeInputField!=null) {
						child.GetComponent<CombatPlayer>().initiativeInputField.text = "0";
						child.GetComponent<CombatPlayer>().initiative = 0;
					}
				}
				setIsEditInit(combatToolbarPlayersContainer, true);

			} else {
				setIsEditInit(combatPlayersContainer, false);
				foreach(Transform child in combatPlayersContainer) {
					if (child.GetComponent<CombatPlayer>().initiativeInputField!=null) {
						child.GetComponent<CombatPlayer>().initiativeInputField.text = "0";
						child.GetComponent<CombatPlayer>().initiative = 0;
					}
				}
				setIsEditInit(combatPlayersContainer, true);				
			}
		}
		private void setIsEditInit(Transform container, bool isCanEdit) {
			foreach(Transform child in container) {
				child.GetComponent<CombatPlayer>().canEditInit = isCanEdit;
			}
		}
		/// <summary>
		/// Stores the roll both as the numeric initiative, which onEditInit sorts on, and as field
		/// text.
		/// </summary>
		public void playerRollInit(string userIdIn, int init) {
			foreach(Transform child in combatToolbarPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userIdIn) {
					child.GetComponent<CombatPlayer>().initiative = init;
					child.GetComponent<CombatPlayer>().initiativeInputField.text = init.ToString();
				}
			}
			foreach(Transform child in combatPlayersContainer) {
				if (child.GetComponent<CombatPlayer>().userId==userIdIn) {
					child.GetComponent<CombatPlayer>().initiative = init;
					child.GetComponent<CombatPlayer>().initiativeInputField.text = init.ToString();
				}
			}
		}
		/// <summary>
		/// Reorders each list by descending initiative. For example, initiatives 5, 12 and 8 end up
		/// at sibling positions 0, 1 and 2 as 12, 8, 5. Array.Sort is not stable, so tied entries
		/// may swap. GetComponentsInChildren skips inactive entries by default, so they keep their
		/// positions.
		/// </summary>
		public void onEditInit() {
			CombatPlayer[] list = combatToolbarPlayersContainer.GetComponentsInChildren<CombatPlayer>();
			System.Array.Sort(list, (a, b) => b.initiative.CompareTo(a.initiative));
			for (int i=0; i < list.Length; i++) {
				list[i].transform.SetSiblingIndex(i);
			}

			CombatPlayer[] list2 = combatPlayersContainer.GetComponentsInChildren<CombatPlayer>();
			System.Array.Sort(list2, (a, b) => b.initiative.CompareTo(a.initiative));
			for (int i=0; i < list2.Length; i++) {
				list2[i].transform.SetSiblingIndex(i);
			}			
		}
		/// <summary>
		/// Counts only the narrow list. More than one child turns the move icons on in both lists,
		/// so a single entry, or none, cannot be dragged.
		/// </summary>
		public void checkCanDrag() {
			if (combatPlayersContainer.childCount>1) {
				canDrag = true;
				setMoveIcons(true);
			} else {
				canDrag = false;
				setMoveIcons(false);
			}
		}
		private void setMoveIcons(bool isEnable) {
			foreach(Transform child in combatPlayersContainer) {
				child.GetComponent<CombatPlayer>().enableCanMove(isEnable);
			}
			foreach(Transform child in combatToolbarPlayersContainer) {
				child.GetComponent<CombatPlayer>().enableCanMove(isEnable);
			}			
		}
	}
}
