/*
 * Manages creating, editing, listing and deleting dungeon-master NPC presets, each a named set of
 * worn props with scale, vertical offset and color, stored through Easy Save (ES3). Every UI
 * action chooses between two parallel widget sets: the toolbar ones when
 * DndConfig.IS_TRANSPARENT_WINDOW is true, the regular ones otherwise. Saving collects the prop
 * thumbnails whose "selection" child is active across the body, face, hat and race groups, writes
 * them under a "_dmNpc"+name key and records that key in the "_savedNPCNames" list. loadDmNPCs
 * then rebuilds both NPC containers from that list. Editing runs the other way: it reopens the add
 * window, re-applies the stored props through the thumbnails' click handlers and remembers the old
 * key so that saving replaces it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace TeltaBex
{
    public class UIDndNPCController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it stays null until this component's Start has run; if several
        /// copies exist, the last one to start wins.
        /// </summary>
        public static UIDndNPCController instance;
        /// <summary>
        /// Menu shown above an NPC entry; positionNPCRightClickMenu moves it under the entry and
        /// then back under one of the two game screens.
        /// </summary>
        public GameObject rightClickNPCMenu;
        /// <summary>
        /// Parent the right-click menu returns to when DndConfig.IS_THIRD_PARTY_STREAMING is true;
        /// dmGameScreenInApp is used otherwise.
        /// </summary>
        public Transform dmGameScreen;
        public Transform dmGameScreenInApp;
        public GameObject addDmNpcWindow;
        public GameObject addDmNpcWindowToolbar;
        public GameObject adjustPropWindow;
        public GameObject adjustPropWindowToolbar;
        public Button adjustNPCPropButton;
        public Button adjustNPCPropButtonToolbar;
        public GameObject closeAddNPCWarningWindow;
        public GameObject closeAddNPCWarningWindowToolbar;
        public TMP_InputField customNPCNameInputField;
        public TMP_InputField customNPCNameInputFieldToolbar;
        public Button createNPCButton;
        public Button createNPCButtonToolbar;
        /// <summary>
        /// Each container holds one instantiated entry per saved NPC plus a child named
        /// "addNPCButton", which clearing and deselection skip by name.
        /// </summary>
        public Transform dmNPCContainer;
        public Transform dmNPCContainerToolbar;
        public List<NPC> selectedDmProps = new List<NPC>();
        /// <summary>
        /// Props applied by wearNPCProps; nothing in this class fills this list.
        /// </summary>
        public List<NPCProps> loadedNPCProps = new List<NPCProps>();
        public GameObject npcSelectionPrefab;
        /// <summary>
        /// Its texture is copied into the matching preview image whenever the add window opens.
        /// </summary>
        public RawImage banubaCameraPlane;
        public RawImage previewImage;
        public RawImage previewImageToolbar;
        /// <summary>
        /// Entry whose right-click menu was used; editNPC and removeNPC read its key and props, so
        /// it must be set before either runs.
        /// </summary>
        [HideInInspector]
        public RightClickNPCSelectionButton rightClickNPCSelectionButton;

        /// <summary>
        /// Last non-empty text typed in a name field; it becomes both the saved NpcName and the key
        /// suffix.
        /// </summary>
        private string _npcName = "";
        /// <summary>
        /// Key of the NPC being edited, or empty when a new NPC is being created; setNPC deletes
        /// this key before saving, and closing the window clears it.
        /// </summary>
        [SerializeField]
        private string _npcEditIndexName = "";
        /// <summary>
        /// One list object reused for every save: onTapAddDmNPC clears it and refills it each time.
        /// </summary>
        private List<NPCProps> _currentNPCProps = new List<NPCProps>();
        /// <summary>
        /// Starting list used only when "_savedNPCNames" does not exist yet; it lives in memory and
        /// keeps earlier additions between calls.
        /// </summary>
        private List<string> _npcNames = new List<string>();

        void Start()
        {
            instance = this;
        }

        /// <summary>
        /// Enables only the create button of the active mode. _npcName changes only on non-empty
        /// text, so clearing the field disables the button but keeps the previous name.
        /// </summary>
        public void onNPCNameInputFieldChange(TMP_InputField input)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                if (input.text.Length > 0)
                {
                    createNPCButtonToolbar.interactable = true;
                    _npcName = input.text;
                }
                else
                {
                    createNPCButtonToolbar.interactable = false;
                }
            }
            else
            {
                if (input.text.Length > 0)
                {
                    createNPCButton.interactable = true;
                    _npcName = input.text;
                }
                else
                {
                    createNPCButton.interactable = false;
                }
            }
        }

        /// <summary>
        /// The adjust button is only switched off in transparent-window mode, because
        /// activateAdjustNPCPropButton does nothing otherwise.
        /// </summary>
        public void resetAddNPCWindow()
        {
            UIDndPropController.instance.hideAllProps();
            UIDndPropController.instance.resetDMThumbnailProperties();
            activateAdjustNPCPropButton(false);
        }

        public void showCloseNPCWindowWarning(bool isShow)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                closeAddNPCWarningWindowToolbar.SetActive(isShow);
            }
            else
            {
                closeAddNPCWarningWindow.SetActive(isShow);
            }
        }

        /// <summary>
        /// Opening shows the camera preview, the face and body groups and the face mesh, then opens
        /// the "hat" category. Closing clears the edit key and both name fields, hides props and
        /// the face mesh, and closes the adjust and warning windows.
        /// </summary>
        public void showAddDmNPCWindow(bool isShow)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                addDmNpcWindowToolbar.SetActive(isShow);
            }
            else
            {
                addDmNpcWindow.SetActive(isShow);
            }

            if(isShow)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    previewImageToolbar.texture = banubaCameraPlane.texture;
                }
                else
                {
                    previewImage.texture = banubaCameraPlane.texture;
                }

                UIDndCameraController.instance.faces.SetActive(true);
                UIDndCameraController.instance.bodyCostumeGroup.SetActive(true);
                UIDndCharacterController.instance.facemesh.SetActive(true);
                UIDndPropController.instance.onTapPropCategory("hat");
            }
            else
            {
                // Clearing the edit key here means the next save after reopening creates a new NPC
                // instead of replacing the previously edited one.
                _npcEditIndexName = "";
                customNPCNameInputField.text = "";
                customNPCNameInputFieldToolbar.text = "";
                UIDndPropController.instance.hideAllProps();
                UIDndCharacterController.instance.facemesh.SetActive(false);
                // onTapShowAdjustPropWindow also calls loadDmNPCs, so closing this window rebuilds
                // the NPC lists.
                onTapShowAdjustPropWindow(false);
                showCloseNPCWindowWarning(false);
            }
        }

        /// <summary>
        /// The NPC lists are reloaded on both show and hide.
        /// </summary>
        public void onTapShowAdjustPropWindow(bool isShow)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                adjustPropWindowToolbar.SetActive(isShow);
            }
            else
            {
                adjustPropWindow.SetActive(isShow);
            }

            loadDmNPCs();
        }

        /// <summary>
        /// In the regular (non-transparent) mode this method changes nothing.
        /// </summary>
        public void activateAdjustNPCPropButton(bool isActivate)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                adjustNPCPropButtonToolbar.interactable = isActivate;
            }
        }

        /// <summary>
        /// Shows the face, body group and face mesh after hiding every prop, so only loadedNPCProps
        /// end up applied.
        /// </summary>
        public void wearNPCProps()
        {
            UIDndCameraController.instance.faces.SetActive(true);
            UIDndCameraController.instance.bodyCostumeGroup.SetActive(true);
            UIDndPropController.instance.hideAllProps();
            UIDndCharacterController.instance.facemesh.SetActive(true);
            StartCoroutine(wearingNPCProps(loadedNPCProps));
        }

        public void wearEditNPCProps(List<NPCProps> npcProps)
        {
            StartCoroutine(wearingNPCProps(npcProps));
        }

        /// <summary>
        /// For each stored prop, scans the body, face, hat and race groups and selects every
        /// thumbnail whose propName equals PropName. A prop name with no matching thumbnail is
        /// skipped without notice.
        /// </summary>
        IEnumerator wearingNPCProps(List<NPCProps> npcProps)
        {
            // Resumes at the end of the current frame, so the matching runs after the rest of the
            // caller's code in this frame, such as editNPC setting the name fields and selection
            // markers.
            yield return new WaitForEndOfFrame();

            for (int i = 0; i < npcProps.Count; i++)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    foreach (Transform thumbnail in UIDndPropController.instance.dmBodyCategoryToolbar.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmFaceCategoryToolbar.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmHatCategoryToolbar.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmRaceCategoryToolbar.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                        }
                    }
                }
                else
                {
                    foreach (Transform thumbnail in UIDndPropController.instance.dmBodyGrid.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmFaceGrid.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmHatGrid.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmRaceGrid.transform)
                    {
                        DndProp dndProp = thumbnail.GetComponent<DndProp>();
                        if (dndProp.propName == npcProps[i].PropName)
                        {
                            selectPropThumbnail(thumbnail, dndProp, npcProps[i]);
                            // Only in the grid (non-transparent) branch, the race props
                            // "dragonborn" and "orc" also hide the face mesh and show their own
                            // body and head objects; other race names get no extra step.
                            switch (dndProp.propName)
                            {
                                case "dragonborn":
                                    UIDndCharacterController.instance.facemesh.SetActive(false);
                                    UIDndPropController.instance.dragonbornBody.SetActive(true);
                                    UIDndPropController.instance.dragonbornHead.SetActive(true);
                                    break;
                                case "orc":
                                    UIDndCharacterController.instance.facemesh.SetActive(false);
                                    UIDndPropController.instance.orcBody.SetActive(true);
                                    UIDndPropController.instance.orcHead.SetActive(true);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the stored scale, posY and color onto the DndProp and activates its target object
        /// when one exists. It then hides the selection marker and invokes the button's click
        /// handler, so that handler runs with the stored values already set. RotX, RotY, RotZ and
        /// PosX are not applied.
        /// </summary>
        void selectPropThumbnail(Transform thumbnail, DndProp dndProp, NPCProps npcProps)
        {
            if (dndProp.targetProp != null)
            {
                dndProp.targetProp.SetActive(true);
                dndProp.scale = npcProps.Scale;
                dndProp.posY = npcProps.PosY;
                dndProp.color = npcProps.Color;
            }
            thumbnail.Find("selection").gameObject.SetActive(false);
            thumbnail.GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// Rebuilds _currentNPCProps from the thumbnails whose "selection" child is active, in
        /// group order body, face, hat, race, then saves and closes the window.
        /// </summary>
        public void onTapAddDmNPC()
        {
            _currentNPCProps.Clear();

            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                foreach (Transform thumbnail in UIDndPropController.instance.dmBodyCategoryToolbar.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }

                foreach (Transform thumbnail in UIDndPropController.instance.dmFaceCategoryToolbar.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }

                foreach (Transform thumbnail in UIDndPropController.instance.dmHatCategoryToolbar.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }

                foreach (Transform thumbnail in UIDndPropController.instance.dmRaceCategoryToolbar.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }
            }
            else
            {
                foreach (Transform thumbnail in UIDndPropController.instance.dmBodyGrid.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }

                foreach (Transform thumbnail in UIDndPropController.instance.dmFaceGrid.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }

                foreach (Transform thumbnail in UIDndPropController.instance.dmHatGrid.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }

                foreach (Transform thumbnail in UIDndPropController.instance.dmRaceGrid.transform)
                {
                    if (thumbnail.Find("selection").gameObject.activeSelf)
                    {
                        _currentNPCProps.Add(setNPCProps(thumbnail.GetComponent<DndProp>()));
                    }
                }
            }

            // setNPC must run before the window closes, because closing clears _npcEditIndexName,
            // which setNPC needs in order to replace an edited NPC.
            setNPC();
            showAddDmNPCWindow(false);
        }

        /// <summary>
        /// Writes the NPC under a key built from _npcName and registers that key in the saved-name
        /// list; when editing, the old key is removed first.
        /// </summary>
        void setNPC()
        {
            // A rename, for example from "Goblin" to "Ogre", deletes "_dmNpcGoblin" and its list
            // entry and then saves "_dmNpcOgre". If the name is unchanged, the same key is deleted
            // and then saved again.
            if (_npcEditIndexName != "")
            {
                ES3.DeleteKey(_npcEditIndexName);
                addNPCName(false, _npcEditIndexName);
            }

            // Fields of the struct are assigned one by one; both must be set before npc can be
            // used.
            NPC npc;
            npc.NpcName = _npcName;
            npc.NpcProps = _currentNPCProps;

            // Example: name "Goblin" gives the key "_dmNpcGoblin". Saving two NPCs with the same
            // name writes the same key, so the later one replaces the earlier one, and addNPCName
            // keeps a single list entry.
            string indexName = "_dmNpc" + _npcName;
            addNPCName(true, indexName);
            ES3.Save(indexName, npc);
            loadDmNPCs();
        }

        /// <summary>
        /// Loads the right-clicked NPC into the add window: it sets the edit key, opens the window,
        /// schedules the props to be re-applied and fills both name fields with the entry's title.
        /// </summary>
        public void editNPC()
        {
            _npcEditIndexName = rightClickNPCSelectionButton.npcIndexName;
            showAddDmNPCWindow(true);
            // The coroutine's matching loop runs at the end of this frame, after the selection
            // markers below are already set.
            wearEditNPCProps(rightClickNPCSelectionButton.dmProps);
            customNPCNameInputField.text = rightClickNPCSelectionButton.npcSelectionNPCTitle.text;
            customNPCNameInputFieldToolbar.text = rightClickNPCSelectionButton.npcSelectionNPCTitle.text;

            //Select thumbnails on edit
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                // Marks every thumbnail matching a stored prop as selected right away, so
                // onTapAddDmNPC would collect it; selectPropThumbnail later hides the marker again
                // just before it invokes the click.
                for (int i = 0; i < rightClickNPCSelectionButton.dmProps.Count; i++)
                {
                    foreach (Transform thumbnail in UIDndPropController.instance.dmBodyCategoryToolbar.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmFaceCategoryToolbar.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmHatCategoryToolbar.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmRaceCategoryToolbar.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }
                }
            }            
            else
            {
                for (int i = 0; i < rightClickNPCSelectionButton.dmProps.Count; i++)
                {
                    foreach (Transform thumbnail in UIDndPropController.instance.dmBodyGrid.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmFaceGrid.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmHatGrid.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }

                    foreach (Transform thumbnail in UIDndPropController.instance.dmRaceGrid.transform)
                    {
                        if (thumbnail.GetComponent<DndProp>().propName == rightClickNPCSelectionButton.dmProps[i].PropName)
                        {
                            thumbnail.Find("selection").gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the key from the saved-name list, deletes its data and rebuilds both NPC
        /// containers.
        /// </summary>
        public void removeNPC()
        {
            string npcIndexName = rightClickNPCSelectionButton.npcIndexName;
            addNPCName(false, npcIndexName);
            ES3.DeleteKey(npcIndexName);
            loadDmNPCs();
        }

        /// <summary>
        /// Adds the key to, or removes it from, the persisted "_savedNPCNames" list. When isAdd is
        /// true it loads, appends unless already present, and saves again.
        /// </summary>
        void addNPCName(bool isAdd, string npcName)
        {
            if (isAdd)
            {
                if (ES3.KeyExists("_savedNPCNames"))
                {
                    List<string> npcNames = ES3.Load<List<string>>("_savedNPCNames");

                    if (!npcNames.Contains(npcName))
                    {
                        npcNames.Add(npcName);
                    }

                    ES3.Save<List<string>>("_savedNPCNames", npcNames);
                }
                else
                {
                    // With no saved list yet, the key is appended to the in-memory _npcNames
                    // without a duplicate check, and that list is saved as the first version.
                    _npcNames.Add(npcName);
                    ES3.Save<List<string>>("_savedNPCNames", _npcNames);
                }
            }
            else
            {
                // When no list has been saved yet, removing does nothing.
                if (ES3.KeyExists("_savedNPCNames"))
                {
                    List<string> npcNames = ES3.Load<List<string>>("_savedNPCNames");

                    if (npcNames.Contains(npcName))
                    {
                        npcNames.Remove(npcName);
                    }

                    ES3.Save<List<string>>("_savedNPCNames", npcNames);
                }
            }
        }

        /// <summary>
        /// Value stored under each "_dmNpc"+name key: the display name and the props worn.
        /// </summary>
        public struct NPC
        {
            public string NpcName;
            public List<NPCProps> NpcProps;

            public NPC(string npcName, List<NPCProps> npcProps)
            {
                NpcName = npcName;
                NpcProps = npcProps;
            }
        }

        /// <summary>
        /// One worn prop. setNPCProps fills only PropName, Scale, PosY and Color, so the rotations
        /// and PosX stay 0 in saved data.
        /// </summary>
        public struct NPCProps
        {
            public string PropName;
            public float Scale;
            public float RotX;
            public float RotY;
            public float RotZ;
            public float PosX;
            public float PosY;
            public string Color;

            public NPCProps(string npcName, string propName, float scale, float rotX, float rotY, float rotZ, float posX, float posY, string color)
            {
                PropName = propName;
                Scale = scale;
                RotX = rotX;
                RotY = rotY;
                RotZ = rotZ;
                PosX = posX;
                PosY = posY;
                Color = color;
            }
        }

        /// <summary>
        /// Snapshots a thumbnail's current prop name, vertical offset, scale and color into a new
        /// NPCProps value.
        /// </summary>
        NPCProps setNPCProps(DndProp dndProp)
        {
            NPCProps npcProps = new NPCProps();
            npcProps.PropName = dndProp.propName;
            npcProps.PosY = dndProp.posY;
            npcProps.Scale = dndProp.scale;
            npcProps.Color = dndProp.color;
            return npcProps;
        }

        /// <summary>
        /// Turns off the "selection" marker on every NPC entry of the active container except the
        /// given one and the "addNPCButton" child.
        /// </summary>
        public void deselectNPCThumbnails(Transform selectedThumbnail)
        {
            if (DndConfig.IS_TRANSPARENT_WINDOW)
            {
                foreach (Transform thumbnail in dmNPCContainerToolbar)
                {
                    if (thumbnail != selectedThumbnail && thumbnail.name != "addNPCButton")
                    {
                        thumbnail.Find("selection").gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (Transform thumbnail in dmNPCContainer)
                {
                    if (thumbnail != selectedThumbnail && thumbnail.name != "addNPCButton")
                    {
                        thumbnail.Find("selection").gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Places the menu relative to the clicked entry, then moves it under the game screen.
        /// </summary>
        public void positionNPCRightClickMenu(Transform obj)
        {
            rightClickNPCMenu.gameObject.SetActive(true);
            // Passing false keeps the menu's local values, so the anchor settings below are
            // measured against obj.
            rightClickNPCMenu.transform.SetParent(obj, false);

            // Anchors at obj's top centre with a bottom-centre pivot, so at offset zero the menu's
            // bottom edge sits on obj's top edge.
            rightClickNPCMenu.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1);
            rightClickNPCMenu.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1);
            rightClickNPCMenu.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0);
            rightClickNPCMenu.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            rightClickNPCMenu.transform.localScale = new Vector3(1, 1, 1);

            // The check runs while obj is still the parent, so the offset is measured in obj's
            // space.
            checkRightClickMenuYPosition();

            if(DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                // SetParent without a second argument keeps the world position, so the menu stays
                // where it was placed while moving into the screen's hierarchy.
                rightClickNPCMenu.transform.SetParent(dmGameScreen);
            }
            else
            {
                rightClickNPCMenu.transform.SetParent(dmGameScreenInApp);
            }
        }

        /// <summary>
        /// Shifts the menu down when its y offset is above -140. After positionNPCRightClickMenu y
        /// is 0, giving 0 - |0 - 140| = -140. Any y in (-140, 0] also ends at -140, while y = 20
        /// gives 20 - 120 = -100.
        /// </summary>
        void checkRightClickMenuYPosition()
        {
            Vector2 position = rightClickNPCMenu.GetComponent<RectTransform>().anchoredPosition;
            if (position.y > -140)
            {
                rightClickNPCMenu.GetComponent<RectTransform>().anchoredPosition = new Vector2(position.x, position.y - Mathf.Abs(Mathf.Abs(position.y) - 140));
            }
        }

        /// <summary>
        /// Removes old entries, then creates one entry per saved key in each container, so both
        /// views always show the same list.
        /// </summary>
        public void loadDmNPCs()
        {
            clearNPCPrefabs();
            if (ES3.KeyExists("_savedNPCNames"))
            {
                List<string> npcNames = ES3.Load<List<string>>("_savedNPCNames");

                for (int i = 0; i < npcNames.Count; i++)
                {
                    // Two instances per key: one for the regular container and one for the toolbar
                    // container.
                    var npcSelection = Instantiate(npcSelectionPrefab);
                    var npcSelectionToolbar = Instantiate(npcSelectionPrefab);

                    npcSelectionToolbar.transform.SetParent(dmNPCContainerToolbar, false);
                    npcSelection.transform.SetParent(dmNPCContainer, false);

                    setNPCProperties(npcSelection, npcNames[i]);
                    setNPCProperties(npcSelectionToolbar, npcNames[i]);
                }
            }
        }

        /// <summary>
        /// Loads the NPC stored under the key and copies its props, key and display name onto the
        /// entry's RightClickNPCSelectionButton. Props are appended to whatever dmProps list the
        /// fresh prefab instance already has.
        /// </summary>
        void setNPCProperties(GameObject npcSelection, string npcIndexName)
        {
            NPC npc = ES3.Load<NPC>(npcIndexName);
            for (int i = 0; i < npc.NpcProps.Count; i++)
            {
                npcSelection.GetComponent<RightClickNPCSelectionButton>().dmProps.Add(npc.NpcProps[i]);
            }
            npcSelection.GetComponent<RightClickNPCSelectionButton>().npcIndexName = npcIndexName;
            npcSelection.GetComponent<RightClickNPCSelectionButton>().npcSelectionNPCTitle.text = npc.NpcName;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so in loadDmNPCs the old entries stay
        /// children alongside the newly added ones until then.
        /// </summary>
        void clearNPCPrefabs()
        {
            foreach (Transform thumbnail in dmNPCContainer)
            {
                if (thumbnail.name != "addNPCButton")
                {
                    Destroy(thumbnail.gameObject);
                }
            }

            foreach (Transform thumbnail in dmNPCContainerToolbar)
            {
                if (thumbnail.name != "addNPCButton")
                {
                    Destroy(thumbnail.gameObject);
                }
            }
        }
    }
}
