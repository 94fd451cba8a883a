/*
 * Runs the prop dressing screen for a character in two modes, picked by
 * UIDndGameController.instance.isDungeonMaster: a player panel, and a dungeon-master panel whose
 * grid or toolbar layout is picked by DndConfig.IS_TRANSPARENT_WINDOW. Thumbnail buttons carry a
 * DndProp and a child named "selection". Tapping one toggles that marker, and in player mode it
 * adds or removes an entry in selectedProps through setProp, which sets the face mesh and saves
 * through CharacterController. loadProps rebuilds worn props from a saved list. Category tabs run
 * showPropGroup, then onTapPropCategory, then setUIState, which sets slider ranges and reloads the
 * selected thumbnail into _currentProp for the slider and color handlers. The static instance is
 * set only in Start, so callers must run after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class UIDndPropController : MonoBehaviour
    {
        /// <summary>
        /// Set in Start, not Awake, so another script that reads it during its own Awake or before
        /// this Start has run gets null. If several enabled copies exist, the last one to start
        /// holds the reference.
        /// </summary>
        public static UIDndPropController instance;

        /// <summary>
        /// Only hidden, when the freckles face texture is chosen in onTapFaceProp. Nothing in this
        /// class shows it again.
        /// </summary>
        public GameObject propPropertiesInfoFrame;

        /// <summary>
        /// Ten panels, five per mode. showPropGroup hides all of them and then shows at most one.
        /// </summary>
        [Header("Prop Groups")]
        public GameObject playerBodyGroup;
        public GameObject playerFaceGroup;
        public GameObject playerHatGroup;
        public GameObject playerRaceGroup;
        public GameObject playerReadyPlayerMeGroup;

        [Space(8)]
        public GameObject dmBodyGroup;
        public GameObject dmFaceGroup;
        public GameObject dmHatGroup;
        public GameObject dmRaceGroup;
        public GameObject dmReadyPlayerMeGroup;

        /// <summary>
        /// Tab images tinted white when their panel is shown and grey (_unselectedButtonColor)
        /// otherwise. hideSeeAllGroups resets both the player and DM sets whatever the mode.
        /// </summary>
        [Header("Player Prop Buttons")]
        public RawImage playerBodyButton;
        public RawImage playerFaceButton;
        public RawImage playerHatButton;
        public RawImage playerRaceButton;
        public RawImage playerReadyPlayerMebutton;

        [Space(8)]
        public RawImage dmBodyButton;
        public RawImage dmFaceButton;
        public RawImage dmHatButton;
        public RawImage dmRaceButton;
        public RawImage dmReadyPlayerMebutton;

        /// <summary>
        /// Three slider pairs edit the same _currentProp. The scale and Y handlers read the player
        /// slider, the DM slider or the DM toolbar slider, depending on the mode and the
        /// transparent-window flag.
        /// </summary>
        [Header("Prop Properties")]
        public GameObject colorGroup;
        public GameObject scaleGroup;
        public GameObject positionGroup;
        public GameObject dmColorGroup;
        public GameObject dmScaleGroup;
        public GameObject dmPositionGroup;
        public GameObject dmColorGroupToolbar;
        public GameObject dmScaleGroupToolbar;
        public GameObject dmPositionGroupToolbar;
        /// <summary>
        /// Read by onReleaseScaleslider in any mode when the scale is stored back into the current
        /// thumbnail. setUIState never changes this slider's range.
        /// </summary>
        public Slider scaleSlider;
        /// <summary>
        /// Read by onReleaseYPosSlider in any mode. setUIState sets its range to -50..250 only in
        /// player mode.
        /// </summary>
        public Slider yPosSlider;
        public Slider dmScaleSlider;
        public Slider dmYPosSlider;
        public Slider dmScaleSliderToolbar;
        public Slider dmYPosSliderToolbar;
        public Button dmAdjustPropButton;
        public GameObject dmAdjustPropWindow;
        public Button playerAdjustPropButton;
        public GameObject playerAdjustPropWindow;

        /// <summary>
        /// hideBodyProps turns off every child of bodyPropsGroup, so a body prop object is cleared
        /// on a new choice only if it sits under this transform. The hat and face groups below work
        /// the same way.
        /// </summary>
        [Header("Body")]
        public Transform bodyPropsGroup;
        public GameObject cloakBody;
        public GameObject ironArmor;
        public GameObject leatherArmor;
        public GameObject leatherPlatedArmor;
        public GameObject skullNecklace;
        public GameObject spikedArmor;
     
        [Header("Hat")]
        public Transform hatPropsGroup;
        public GameObject antlerHelmet;
        public GameObject cloakHead;
        public GameObject crown;
        public GameObject crown02;
        public GameObject elvenHood;
        public GameObject flowerCrown;
        public GameObject hair01;
        public GameObject hair02;
        public GameObject jesterHat;
        public GameObject knightHelmet;
        public GameObject starHeadband;
        public GameObject tiara;
        public GameObject valkyrieHelmet;
        public GameObject vikingHelmet;
        public GameObject witchHat;
        public GameObject wizardHood;

        [Header("Face")]
        public Transform facePropsGroup;
        public GameObject beard;
        public GameObject elfEars;
        public GameObject frecklesFaceTexture;
        public GameObject longHair;
        public GameObject mustache;
        public GameObject steampunkGlasses;

        [Space(12)]
        [Header("Player Categories")]
        public Transform bodyCategoryGrid;
        public Transform faceCategoryGrid;
        public Transform hatCategoryGrid;
        public Transform raceCategoryGrid;

        [Header("Race")]
        public GameObject dragonbornHead;
        public GameObject dragonbornBody;
        public GameObject orcHead;
        public GameObject orcBody;

        [Header("Dungeon Master")]
        public GameObject dmBodyGrid;
        public GameObject dmFaceGrid;
        public GameObject dmHatGrid;
        public GameObject dmRaceGrid;
        public GameObject dmBodyCategoryToolbarParent;
        public GameObject dmFaceCategoryToolbarParent;
        public GameObject dmHatCategoryToolbarParent;
        public GameObject dmRaceCategoryToolbarParent;
        public GameObject dmBodyCategoryToolbar;
        public GameObject dmFaceCategoryToolbar;
        public GameObject dmHatCategoryToolbar;
        public GameObject dmRaceCategoryToolbar;
        public Image dmBodyCategorySelectionButtonToolbar;
        public Image dmFaceCategorySelectionButtonToolbar;
        public Image dmHatCategorySelectionButtonToolbar;
        public Image dmRaceCategorySelectionButtonToolbar;
        /// <summary>
        /// Swapped onto the DM toolbar category buttons: hideCategoryGraphics puts
        /// unselectedGraphic on all four, and setUIState puts selectedGraphic back on the hat or
        /// race button.
        /// </summary>
        public Sprite selectedGraphic;
        public Sprite unselectedGraphic;

        /// <summary>
        /// Props the player is wearing. setProp adds an entry only when none with the same PropName
        /// exists, so additions keep one entry per name. loadProps replaces this reference with the
        /// caller's list, so later edits change that same list object.
        /// </summary>
        public List<Prop> selectedProps = new List<Prop>();
        public Color32 red = new Color32(150, 39, 55, 255);
        public Color32 blue = new Color32(14, 84, 177, 255);
        public Color32 green = new Color32(84, 156, 43, 255);
        public Color32 yellow = new Color32(255, 130, 10, 255);
        public Color32 black = new Color32(0, 0, 0, 255);
        public Color32 white = new Color32(255, 255, 255, 255);

        /// <summary>
        /// Scratch target inside loadProps only. It is reset to null for each saved entry and tells
        /// setPropProperties(Prop) which object to scale, move and color.
        /// </summary>
        GameObject _currentLoadedProp;
        [SerializeField]
        GameObject _currentProp;
        /// <summary>
        /// Thumbnail whose stored scale, posY and color the release handlers and onTapPropColor
        /// write to. It is set when a thumbnail is selected or loaded and keeps pointing at the
        /// last one after a deselect.
        /// </summary>
        DndProp _currentDndPropThumbnail;
        /// <summary>
        /// Mid grey (120,120,120) used for every tab that is not the current one.
        /// </summary>
        Color32 _unselectedButtonColor = new Color32(120, 120, 120, 255);

        void Start()
        {
            // Publishes this component as the shared instance used by other controllers.
            instance = this;
        }

        /// <summary>
        /// Shows one category panel and lights its tab for the current mode, then applies the
        /// category's UI state. Any string outside the five cases leaves all ten panels hidden and
        /// all tabs grey. For "readyPlayerMe", onTapPropCategory has no matching case, so
        /// setUIState does not run and _currentProp keeps its value.
        /// </summary>
        public void showPropGroup(string propCategory)
        {
            // Everything is reset first, so after this call exactly one panel and one tab are lit
            // for a known category.
            hideSeeAllGroups();

            switch (propCategory)
            {
                case "body":
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        dmBodyButton.color = Color.white;
                        dmBodyGroup.SetActive(true);
                    }
                    else
                    {
                        playerBodyButton.color = Color.white;
                        playerBodyGroup.SetActive(true);
                    }
                    break;
                case "face":
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        dmFaceButton.color = Color.white;
                        dmFaceGroup.SetActive(true);
                    }
                    else
                    {
                        playerFaceButton.color = Color.white;
                        playerFaceGroup.SetActive(true);
                    }
                    break;
                case "hat":
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        dmHatButton.color = Color.white;
                        dmHatGroup.SetActive(true);
                    }
                    else
                    {
                        playerHatButton.color = Color.white;
                        playerHatGroup.SetActive(true);
                    }
                    break;
                case "race":
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        dmRaceButton.color = Color.white;
                        dmRaceGroup.SetActive(true);
                    }
                    else
                    {
                        playerRaceButton.color = Color.white;
                        playerRaceGroup.SetActive(true);
                    }
                    break;
                case "readyPlayerMe":
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        dmReadyPlayerMebutton.color = Color.white;
                        dmReadyPlayerMeGroup.SetActive(true);
                    }
                    else
                    {
                        playerReadyPlayerMebutton.color = Color.white;
                        playerReadyPlayerMeGroup.SetActive(true);
                    }
                    break;
            }

            // Slider ranges and the selected thumbnail's properties follow the category just
            // shown.
            onTapPropCategory(propCategory);
        }

        /// <summary>
        /// Turns every tab grey and hides every panel in both modes, whichever mode is active.
        /// </summary>
        public void hideSeeAllGroups()
        {
            dmBodyButton.color = _unselectedButtonColor;
            dmFaceButton.color = _unselectedButtonColor;
            dmHatButton.color = _unselectedButtonColor;
            dmRaceButton.color = _unselectedButtonColor;
            dmReadyPlayerMebutton.color = _unselectedButtonColor;

            playerBodyButton.color = _unselectedButtonColor;
            playerFaceButton.color = _unselectedButtonColor;
            playerHatButton.color = _unselectedButtonColor;
            playerRaceButton.color = _unselectedButtonColor;
            playerReadyPlayerMebutton.color = _unselectedButtonColor;

            dmBodyGroup.SetActive(false);
            dmFaceGroup.SetActive(false);
            dmHatGroup.SetActive(false);
            dmRaceGroup.SetActive(false);
            dmReadyPlayerMeGroup.SetActive(false);

            playerBodyGroup.SetActive(false);
            playerFaceGroup.SetActive(false);
            playerHatGroup.SetActive(false);
            playerRaceGroup.SetActive(false);
            playerReadyPlayerMeGroup.SetActive(false);
        }

        /// <summary>
        /// Maps the four category strings to categoriesUIState and runs setUIState. Other strings,
        /// including "readyPlayerMe", do nothing.
        /// </summary>
        public void onTapPropCategory(string category)
        {
            switch (category)
            {
                case "body":
                    setUIState(categoriesUIState.bodyCategory);
                    break;
                case "face":
                    setUIState(categoriesUIState.faceCategory);
                    break;
                case "hat":
                    setUIState(categoriesUIState.hatCategory);
                    break;
                case "race":
                    setUIState(categoriesUIState.raceCategory);
                    break;
            }
        }

        /// <summary>
        /// The four tabs that have slider ranges and selection containers. Ready Player Me has no
        /// state here.
        /// </summary>
        enum categoriesUIState { bodyCategory, faceCategory, hatCategory, raceCategory };

        /// <summary>
        /// Rebuilds the worn props from a saved list. It clears every selection marker in the
        /// current mode's containers, adopts the list, switches on each named object and applies
        /// its scale, Y position and color. Objects already active are not turned off here;
        /// hideAllProps does that. Names with no case are skipped.
        /// </summary>
        public void loadProps(List<Prop> savedProps)
        {
            // Passing null excludes no child from the clearing loop, because no child GameObject
            // equals null, so every marker in the mode's body container goes off. The next three
            // calls do the same for face, hat and race.
            turnOffOtherBodyProps(null);
            turnOffOtherFaceProps(null);
            turnOffOtherHatProps(null);
            turnOffOtherRaceProps(null);
            // The list itself is kept, not copied, so selectedProps and the caller share one list
            // from here on.
            selectedProps = savedProps;

            for (int i = 0; i < savedProps.Count; i++)
            {
                // Cleared before each entry so that a name with no case cannot reuse the previous
                // entry's object.
                _currentLoadedProp = null;
                switch (savedProps[i].PropName)
                {
                    case "antlerHelmet":
                        antlerHelmet.SetActive(true);
                        _currentLoadedProp = antlerHelmet;
                        break;
                    case "beard":
                        beard.SetActive(true);
                        _currentLoadedProp = beard;
                        break;
                    case "cloakBody":
                        cloakBody.SetActive(true);
                        _currentLoadedProp = cloakBody;
                        break;
                    case "cloakHead":
                        cloakHead.SetActive(true);
                        _currentLoadedProp = cloakHead;
                        break;
                    case "crown":
                        crown.SetActive(true);
                        _currentLoadedProp = crown;
                        break;
                    case "crown02":
                        crown02.SetActive(true);
                        _currentLoadedProp = crown02;
                        break;
                    case "dragonborn":
                        // A race hides the face mesh and freckles and leaves _currentLoadedProp
                        // null, so the race gets no scale, position or thumbnail update.
                        turnOffAllFaceMeshes();
                        dragonbornBody.SetActive(true);
                        dragonbornHead.SetActive(true);
                        _currentLoadedProp = null;
                        break;
                    case "elfEars":
                        elfEars.SetActive(true);
                        _currentLoadedProp = elfEars;
                        break;
                    case "elvenHood":
                        elvenHood.SetActive(true);
                        _currentLoadedProp = elvenHood;
                        break;
                    case "flowerCrown":
                        flowerCrown.SetActive(true);
                        _currentLoadedProp = flowerCrown;
                        break;
                    case "frecklesFaceTexture":
                        frecklesFaceTexture.SetActive(true);
                        _currentLoadedProp = frecklesFaceTexture;
                        break;
                    case "hair01":
                        hair01.SetActive(true);
                        _currentLoadedProp = hair01;
                        break;
                    case "hair02":
                        hair02.SetActive(true);
                        _currentLoadedProp = hair02;
                        break;
                    case "ironArmor":
                        ironArmor.SetActive(true);
                        _currentLoadedProp = ironArmor;
                        break;
                    case "jesterHat":
                        jesterHat.SetActive(true);
                        _currentLoadedProp = jesterHat;
                        break;
                    case "knightHelmet":
                        // A saved knight helmet also hides the face mesh and freckles. Entries are
                        // applied in list order, so a "frecklesFaceTexture" entry that comes after
                        // the helmet turns the freckles back on.
                        turnOffAllFaceMeshes();
                        knightHelmet.SetActive(true);
                        _currentLoadedProp = knightHelmet;
                        break;
                    case "leatherArmor":
                        leatherArmor.SetActive(true);
                        _currentLoadedProp = leatherArmor;
                        break;
                    case "leatherPlatedArmor":
                        leatherPlatedArmor.SetActive(true);
                        _currentLoadedProp = leatherPlatedArmor;
                        break;
                    case "longHair":
                        longHair.SetActive(true);
                        _currentLoadedProp = longHair;
                        break;
                    case "mustache":
                        mustache.SetActive(true);
                        _currentLoadedProp = mustache;
                        break;
                    case "orc":
                        // Same handling as dragonborn: the face mesh goes off and the orc head and
                        // body come on with no properties applied.
                        turnOffAllFaceMeshes();
                        orcBody.SetActive(true);
                        orcHead.SetActive(true);
                        _currentLoadedProp = null;
                        break;
                    case "skullNecklace":
                        skullNecklace.SetActive(true);
                        _currentLoadedProp = skullNecklace;
                        break;
                    case "spikedArmor":
                        spikedArmor.SetActive(true);
                        _currentLoadedProp = spikedArmor;
                        break;
                    case "starHeadband":
                        starHeadband.SetActive(true);
                        _currentLoadedProp = starHeadband;
                        break;
                    case "steampunkGlasses":
                        steampunkGlasses.SetActive(true);
                        _currentLoadedProp = steampunkGlasses;
                        break;
                    case "tiara":
                        tiara.SetActive(true);
                        _currentLoadedProp = tiara;
                        break;
                    case "valkyrieHelmet":
                        valkyrieHelmet.SetActive(true);
                        _currentLoadedProp = valkyrieHelmet;
                        break;
                    case "vikingHelmet":
                        vikingHelmet.SetActive(true);
                        _currentLoadedProp = vikingHelmet;
                        break;
                    case "witchHat":
                        witchHat.SetActive(true);
                        _currentLoadedProp = witchHat;
                        break;
                    case "wizardHood":
                        wizardHood.SetActive(true);
                        _currentLoadedProp = wizardHood;
                        break;
                }

                // Skipped for race entries and for names that match no case above, which leave
                // _currentLoadedProp null.
                if (_currentLoadedProp != null)
                    setPropProperties(savedProps[i]);
            }
        }

        /// <summary>
        /// Applies one saved entry to _currentLoadedProp, which must be non-null. The scale is
        /// uniform and the position sets only Y, with X and Z forced to 0. RotX/RotY/RotZ and PosX
        /// are not used. For Scale 1.2 and PosY 125, localScale becomes (1.2,1.2,1.2) and
        /// localPosition (0,125,0).
        /// </summary>
        void setPropProperties(Prop properties)
        {
            _currentLoadedProp.transform.localScale = new Vector3(properties.Scale, properties.Scale, properties.Scale);
            _currentLoadedProp.transform.localPosition = new Vector3(0.0f, properties.PosY, 0.0f);

            // A null color skips recoloring, and so does an object without a PropObject component.
            if (properties.Color != null && _currentLoadedProp.GetComponent<PropObject>() != null)
                _currentLoadedProp.GetComponent<PropObject>().setObjectColor(properties.Color);

            // The matching thumbnail gets the same values, so the sliders and markers show what
            // was loaded.
            setThumbnailProperties(properties);
        }

        /// <summary>
        /// Finds the thumbnail whose propName equals the entry's name in the player body, face and
        /// hat grids, stores the entry's values on it and turns on its marker. Children without a
        /// DndProp are skipped. The race grid and the DM containers are not searched, so loaded
        /// race entries never light a thumbnail.
        /// </summary>
        void setThumbnailProperties(Prop properties)
        {
            foreach (Transform child in bodyCategoryGrid.transform)
            {
                if (child.GetComponent<DndProp>() != null)
                {
                    if (child.GetComponent<DndProp>().propName == properties.PropName)
                    {
                        child.GetComponent<DndProp>().setLoadedPropProperties(properties);
                        child.transform.Find("selection").gameObject.SetActive(true);
                    }
                }
            }

            foreach (Transform child in faceCategoryGrid)
            {
                if (child.GetComponent<DndProp>() != null)
                {
                    if (child.GetComponent<DndProp>().propName == properties.PropName)
                    {
                        child.GetComponent<DndProp>().setLoadedPropProperties(properties);
                        child.transform.Find("selection").gameObject.SetActive(true);
                    }
                }
            }

            foreach (Transform child in hatCategoryGrid)
            {
                if (child.GetComponent<DndProp>() != null)
                {
                    if (child.GetComponent<DndProp>().propName == properties.PropName)
                    {
                        child.GetComponent<DndProp>().setLoadedPropProperties(properties);
                        child.transform.Find("selection").gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Clears selection markers only. Worn objects and selectedProps stay as they are.
        /// </summary>
        public void deselectAllProps()
        {
            turnOffOtherBodyProps(null);
            turnOffOtherFaceProps(null);
            turnOffOtherHatProps(null);
            turnOffOtherRaceProps(null);
        }

        /// <summary>
        /// Turns off the face mesh, freckles and every body, face, hat and race object. In player
        /// mode the body, face and hat steps also drop the matching entries from selectedProps, but
        /// race entries stay in the list. Nothing here turns the face mesh back on.
        /// </summary>
        public void hideAllProps()
        {
            turnOffAllFaceMeshes();
            hideBodyProps();
            hideFaceProps();
            hideHatProps();
            hideRaceProps();
        }

        /// <summary>
        /// Puts every player body, face and hat thumbnail back to its defaults with its marker off.
        /// The race grid is left as it is.
        /// </summary>
        public void resetPlayerThumbnailProperties()
        {
            foreach (Transform child in bodyCategoryGrid.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in faceCategoryGrid)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in hatCategoryGrid)
            {
                resetThumbnail(child);
            }
        }

        /// <summary>
        /// Same reset for all eight DM containers, both grids and toolbars, including race. Every
        /// child must carry a DndProp and a "selection" child, because resetThumbnail checks
        /// neither.
        /// </summary>
        public void resetDMThumbnailProperties()
        {
            foreach (Transform child in dmBodyGrid.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in dmFaceGrid.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in dmHatGrid.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in dmBodyCategoryToolbar.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in dmFaceCategoryToolbar.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in dmHatCategoryToolbar.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in dmRaceGrid.transform)
            {
                resetThumbnail(child);
            }

            foreach (Transform child in dmRaceCategoryToolbar.transform)
            {
                resetThumbnail(child);
            }
        }

        /// <summary>
        /// The defaults are scale 1.0, posY 125.0 and an empty color string, with the marker turned
        /// off.
        /// </summary>
        void resetThumbnail(Transform child)
        {
            child.transform.Find("selection").gameObject.SetActive(false);
            child.GetComponent<DndProp>().scale = 1.0f;
            child.GetComponent<DndProp>().posY = 125.0f;
            child.GetComponent<DndProp>().color = "";
        }


        /// <summary>
        /// Opens or closes only the adjust window of the current mode.
        /// </summary>
        public void showAdjustPropWindow(bool isShow)
        {
            if (UIDndGameController.instance.isDungeonMaster)
            {
                dmAdjustPropWindow.SetActive(isShow);
            }
            else
            {
                playerAdjustPropWindow.SetActive(isShow);
            }

        }

        /// <summary>
        /// Toggles one body thumbnail. Other body markers are cleared first, so at most one body
        /// thumbnail stays selected. This thumbnail's own marker then decides between deselect and
        /// select. The select path does not switch on the body object itself.
        /// </summary>
        public void onTapBodyPropGO(GameObject propButton)
        {
            // This runs before the marker is read and skips the tapped button, so its own state is
            // still there to decide the toggle.
            turnOffOtherBodyProps(propButton);

            GameObject selection = propButton.transform.Find("selection").gameObject;

            if (selection.activeSelf)
            {
                if (!UIDndGameController.instance.isDungeonMaster)
                {
                    playerAdjustPropButton.interactable = false;
                    // Removes the entry by name and saves. hideBodyProps below then runs after
                    // that save and drops any other body entries still in the list.
                    setProp(false, setPropProperties(propButton.GetComponent<DndProp>()));
                }
                else
                {
                    dmAdjustPropButton.interactable = false;
                    UIDndNPCController.instance.activateAdjustNPCPropButton(false);
                }

                selection.SetActive(false);
                hideBodyProps();
            }
            else
            {
                // Remembered so that later slider releases and color taps write to this thumbnail.
                _currentDndPropThumbnail = propButton.GetComponent<DndProp>();

                if (!UIDndGameController.instance.isDungeonMaster)
                {
                    playerAdjustPropButton.interactable = true;
                    // The entry is built from the thumbnail's current fields. If an entry with
                    // this name already exists, setProp keeps the old one and discards these
                    // values.
                    setProp(true, setPropProperties(propButton.GetComponent<DndProp>()));
                }
                else
                {
                    UIDndNPCController.instance.activateAdjustNPCPropButton(true);
                    dmAdjustPropButton.interactable = true;
                }

                selection.SetActive(true);
                // The thumbnail then loads its own stored properties.
                propButton.GetComponent<DndProp>().loadPropProperties();
            }
        }

        /// <summary>
        /// Toggles one face thumbnail. Unlike body and hat, other face markers are not cleared, so
        /// several face props can be selected at once. A deselect turns off only this thumbnail's
        /// targetProp instead of the whole face group.
        /// </summary>
        public void onTapFacePropGO(GameObject propButton)
        {
            GameObject selection = propButton.transform.Find("selection").gameObject;

            if (selection.activeSelf)
            {
                if (!UIDndGameController.instance.isDungeonMaster)
                {
                    playerAdjustPropButton.interactable = false;
                    setProp(false, setPropProperties(propButton.GetComponent<DndProp>()));
                }
                else
                {
                    dmAdjustPropButton.interactable = false;
                    UIDndNPCController.instance.activateAdjustNPCPropButton(false);
                }

                selection.SetActive(false);
                // Needs targetProp to be set on the thumbnail. Other face objects stay visible.
                propButton.GetComponent<DndProp>().targetProp.SetActive(false);
            }
            else
            {
                _currentDndPropThumbnail = propButton.GetComponent<DndProp>();

                if (!UIDndGameController.instance.isDungeonMaster)
                {
                    // The player face path opens the adjust window, while the body and hat paths
                    // only enable the adjust button.
                    showAdjustPropWindow(true);
                    setProp(true, setPropProperties(propButton.GetComponent<DndProp>()));
                }
                else
                {
                    UIDndNPCController.instance.activateAdjustNPCPropButton(true);
                    dmAdjustPropButton.interactable = true;
                }

                selection.SetActive(true);
                propButton.GetComponent<DndProp>().loadPropProperties();
            }
        }

        /// <summary>
        /// Same single-select toggle as onTapBodyPropGO, applied to the hat container,
        /// hatPropsGroup and the hat entries of selectedProps.
        /// </summary>
        public void onTapHatPropGO(GameObject propButton)
        {
            turnOffOtherHatProps(propButton);

            GameObject selection = propButton.transform.Find("selection").gameObject;

            if (selection.activeSelf)
            {
                if (!UIDndGameController.instance.isDungeonMaster)
                {
                    playerAdjustPropButton.interactable = false;
                    setProp(false, setPropProperties(propButton.GetComponent<DndProp>()));
                }
                else
                {
                    dmAdjustPropButton.interactable = false;
                    UIDndNPCController.instance.activateAdjustNPCPropButton(false);
                }

                selection.SetActive(false);
                hideHatProps();
            }
            else
            {
                _currentDndPropThumbnail = propButton.GetComponent<DndProp>();

                if (!UIDndGameController.instance.isDungeonMaster)
                {
                    playerAdjustPropButton.interactable = true;
                    setProp(true, setPropProperties(propButton.GetComponent<DndProp>()));
                }
                else
                {
                    UIDndNPCController.instance.activateAdjustNPCPropButton(true);
                    dmAdjustPropButton.interactable = true;
                }

                selection.SetActive(true);
                propButton.GetComponent<DndProp>().loadPropProperties();
            }
        }

        /// <summary>
        /// Single-select toggle for race thumbnails. It never calls setProp, so a race picked here
        /// is neither added to nor removed from selectedProps. A deselect hides both race pairs and
        /// shows the face mesh again in either mode. In DM mode both branches turn the NPC adjust
        /// button off.
        /// </summary>
        public void onTapRacePropGO(GameObject propButton)
        {
            turnOffOtherRaceProps(propButton);

            GameObject selection = propButton.transform.Find("selection").gameObject;

            if (selection.activeSelf)
            {
                if (UIDndGameController.instance.isDungeonMaster)
                {
                    UIDndNPCController.instance.activateAdjustNPCPropButton(false);
                }

                selection.SetActive(false);
                hideRaceProps();

                UIDndCharacterController.instance.facemesh.SetActive(true);
            }
            else
            {
                _currentDndPropThumbnail = propButton.GetComponent<DndProp>();

                if (UIDndGameController.instance.isDungeonMaster)
                {
                    UIDndNPCController.instance.activateAdjustNPCPropButton(false);
                }

                selection.SetActive(true);
                propButton.GetComponent<DndProp>().loadPropProperties();
            }
        }

        /// <summary>
        /// Copies a thumbnail's fields into a new Prop. Every field is assigned before return, so
        /// the uninitialised struct local is allowed. Prop is a value type, so later changes to the
        /// thumbnail do not reach an entry already stored in selectedProps.
        /// </summary>
        Prop setPropProperties(DndProp dndProp)
        {
            Prop propSelected;

            propSelected.PropName = dndProp.propName;
            propSelected.Scale = dndProp.scale;
            propSelected.RotX = dndProp.rotX;
            propSelected.RotY = dndProp.rotY;
            propSelected.RotZ = dndProp.rotZ;
            propSelected.PosX = dndProp.posX;
            propSelected.PosY = dndProp.posY;
            propSelected.Color = dndProp.color;

            return propSelected;
        }

        /// <summary>
        /// Same copy into UIDndNPCController.NPCProps, without the prop name.
        /// </summary>
        UIDndNPCController.NPCProps setDmPropProperties(DndProp dndProp)
        {
            UIDndNPCController.NPCProps propSelected = new UIDndNPCController.NPCProps();

            propSelected.Scale = dndProp.scale;
            propSelected.RotX = dndProp.rotX;
            propSelected.RotY = dndProp.rotY;
            propSelected.RotZ = dndProp.rotZ;
            propSelected.PosX = dndProp.posX;
            propSelected.PosY = dndProp.posY;
            propSelected.Color = dndProp.color;

            return propSelected;
        }

        /// <summary>
        /// Picks the body container for the current mode (DM toolbar, DM grid or player grid) and
        /// turns off the marker of every child except currentSelection. With null, all markers go
        /// off. The face, hat and race versions below follow the same pattern.
        /// </summary>
        void turnOffOtherBodyProps(GameObject currentSelection)
        {
            if (UIDndGameController.instance.isDungeonMaster)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    foreach (Transform child in dmBodyCategoryToolbar.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    foreach (Transform child in dmBodyGrid.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                foreach (Transform child in bodyCategoryGrid.transform)
                {
                    if (child.gameObject != currentSelection)
                    {
                        child.transform.Find("selection").gameObject.SetActive(false);
                    }
                }
            }
        }

        void turnOffOtherFaceProps(GameObject currentSelection)
        {
            if (UIDndGameController.instance.isDungeonMaster)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    foreach (Transform child in dmFaceCategoryToolbar.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    foreach (Transform child in dmFaceGrid.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                foreach (Transform child in faceCategoryGrid)
                {
                    if (child.gameObject != currentSelection)
                    {
                        child.transform.Find("selection").gameObject.SetActive(false);
                    }
                }
            }
        }

        void turnOffOtherHatProps(GameObject currentSelection)
        {
            if (UIDndGameController.instance.isDungeonMaster)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    foreach (Transform child in dmHatCategoryToolbar.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    foreach (Transform child in dmHatGrid.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                foreach (Transform child in hatCategoryGrid)
                {
                    if (child.gameObject != currentSelection)
                    {
                        child.transform.Find("selection").gameObject.SetActive(false);
                    }
                }
            }
        }

        void turnOffOtherRaceProps(GameObject currentSelection)
        {
            // For a player, race markers are cleared in raceCategoryGrid. For the DM, the toolbar
            // or grid is picked as in the other categories.
            if (UIDndGameController.instance.isDungeonMaster)
            {
                if (DndConfig.IS_TRANSPARENT_WINDOW)
                {
                    foreach (Transform child in dmRaceCategoryToolbar.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    Debug.Log("turn off other body props");
                    foreach (Transform child in dmRaceGrid.transform)
                    {
                        if (child.gameObject != currentSelection)
                        {
                            child.transform.Find("selection").gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                foreach (Transform child in raceCategoryGrid.transform)
                {
                    if (child.gameObject != currentSelection)
                    {
                        child.transform.Find("selection").gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows one body prop and makes it the slider and color target. hideBodyProps runs first,
        /// so every body object goes off and, in player mode, body entries leave selectedProps. A
        /// name with no case leaves all body props hidden and _currentProp unchanged.
        /// </summary>
        public void onTapBodyProp(string propSelected)
        {
            hideBodyProps();

            switch (propSelected)
            {
                case "cloakBody":
                    cloakBody.SetActive(true);
                    _currentProp = cloakBody;
                    break;
                case "ironArmor":
                    ironArmor.SetActive(true);
                    _currentProp = ironArmor;
                    break;
                case "leatherArmor":
                    leatherArmor.SetActive(true);
                    _currentProp = leatherArmor;
                    break;
                case "leatherPlatedArmor":
                    leatherPlatedArmor.SetActive(true);
                    _currentProp = leatherPlatedArmor;
                    break;
                case "skullNecklace":
                    skullNecklace.SetActive(true);
                    _currentProp = skullNecklace;
                    break;
                case "spikedArmor":
                    spikedArmor.SetActive(true);
                    _currentProp = spikedArmor;
                    break;
            }
        }

        /// <summary>
        /// Shows one face prop and makes it the target. hideFaceProps turns every face object off
        /// first, so this path shows at most one face prop even though onTapFacePropGO allows
        /// several markers.
        /// </summary>
        public void onTapFaceProp(string propSelected)
        {
            hideFaceProps();

            switch (propSelected)
            {
                case "beard":
                    beard.SetActive(true);
                    _currentProp = beard;
                    break;
                case "elfEars":
                    elfEars.SetActive(true);
                    _currentProp = elfEars;
                    break;
                case "frecklesFaceTexture":
                    // For freckles, the properties info frame is hidden as well.
                    propPropertiesInfoFrame.SetActive(false);
                    frecklesFaceTexture.SetActive(true);
                    _currentProp = frecklesFaceTexture;
                    break;
                case "longHair":
                    longHair.SetActive(true);
                    _currentProp = longHair;
                    break;
                case "mustache":
                    mustache.SetActive(true);
                    _currentProp = mustache;
                    break;
                case "steampunkGlasses":
                    steampunkGlasses.SetActive(true);
                    _currentProp = steampunkGlasses;
                    break;
            }
        }

        /// <summary>
        /// Shows one hat prop after hiding all of them and makes it the target. Unlike the
        /// loadProps path, choosing the knight helmet here does not hide the face mesh.
        /// </summary>
        public void onTapHatProp(string propSelected)
        {
            hideHatProps();

            switch (propSelected)
            {
                case "antlerHelmet":
                    antlerHelmet.SetActive(true);
                    _currentProp = antlerHelmet;
                    break;
                case "cloakHead":
                    cloakHead.SetActive(true);
                    _currentProp = cloakHead;
                    break;
                case "crown":
                    crown.SetActive(true);
                    _currentProp = crown;
                    break;
                case "crown02":
                    crown02.SetActive(true);
                    _currentProp = crown02;
                    break;
                case "elvenHood":
                    elvenHood.SetActive(true);
                    _currentProp = elvenHood;
                    break;
                case "flowerCrown":
                    flowerCrown.SetActive(true);
                    _currentProp = flowerCrown;
                    break;
                case "hair01":
                    hair01.SetActive(true);
                    _currentProp = hair01;
                    break;
                case "hair02":
                    hair02.SetActive(true);
                    _currentProp = hair02;
                    break;
                case "jesterHat":
                    jesterHat.SetActive(true);
                    _currentProp = jesterHat;
                    break;
                case "knightHelmet":
                    knightHelmet.SetActive(true);
                    _currentProp = knightHelmet;
                    break;
                case "starHeadband":
                    starHeadband.SetActive(true);
                    _currentProp = starHeadband;
                    break;
                case "tiara":
                    tiara.SetActive(true);
                    _currentProp = tiara;
                    break;
                case "valkyrieHelmet":
                    valkyrieHelmet.SetActive(true);
                    _currentProp = valkyrieHelmet;
                    break;
                case "vikingHelmet":
                    vikingHelmet.SetActive(true);
                    _currentProp = vikingHelmet;
                    break;
                case "witchHat":
                    witchHat.SetActive(true);
                    _currentProp = witchHat;
                    break;
                case "wizardHood":
                    wizardHood.SetActive(true);
                    _currentProp = wizardHood;
                    break;
            }
        }

        /// <summary>
        /// Hides both race pairs, then shows the chosen one with the face mesh and freckles off.
        /// _currentProp is set to null, so the sliders have no target. Any other string only hides
        /// the races and does not restore the face mesh.
        /// </summary>
        public void onTapRaceProp(string propSelected)
        {
            hideRaceProps();

            switch (propSelected)
            {
                case "dragonborn":
                    turnOffAllFaceMeshes();
                    dragonbornBody.SetActive(true);
                    dragonbornHead.SetActive(true);
                    _currentProp = null;
                    break;
                case "orc":
                    turnOffAllFaceMeshes();
                    orcBody.SetActive(true);
                    orcHead.SetActive(true);
                    _currentProp = null;
                    break;
            }

            // The string goes to face tracking for every value, including ones that matched no
            // case above.
            FaceMaskActionUnits.instance.setRaceFaceTracking(propSelected);
        }

        /// <summary>
        /// Turns off every body object. In player mode it also removes from selectedProps each
        /// entry whose name matches a thumbnail in bodyCategoryGrid. Each grid child needs a
        /// DndProp. The list is changed here but not saved.
        /// </summary>
        void hideBodyProps()
        {
            foreach (Transform child in bodyPropsGroup)
            {
                child.gameObject.SetActive(false);
            }

            if (!UIDndGameController.instance.isDungeonMaster)
            {
                foreach (Transform child in bodyCategoryGrid.transform)
                {
                    for (int i = 0; i < selectedProps.Count; i++)
                    {
                        if (child.GetComponent<DndProp>().propName == selectedProps[i].PropName)
                        {
                            selectedProps.Remove(selectedProps[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Face version of hideBodyProps, using facePropsGroup and faceCategoryGrid.
        /// </summary>
        void hideFaceProps()
        {
            foreach (Transform child in facePropsGroup)
            {
                child.gameObject.SetActive(false);
            }

            if (!UIDndGameController.instance.isDungeonMaster)
            {
                foreach (Transform child in faceCategoryGrid)
                {
                    for (int i = 0; i < selectedProps.Count; i++)
                    {
                        if (child.GetComponent<DndProp>().propName == selectedProps[i].PropName)
                        {
                            selectedProps.Remove(selectedProps[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hat version of hideBodyProps, using hatPropsGroup and hatCategoryGrid.
        /// </summary>
        void hideHatProps()
        {
            foreach (Transform child in hatPropsGroup)
            {
                child.gameObject.SetActive(false);
            }

            if (!UIDndGameController.instance.isDungeonMaster)
            {
                foreach (Transform child in hatCategoryGrid.transform)
                {
                    for (int i = 0; i < selectedProps.Count; i++)
                    {
                        if (child.GetComponent<DndProp>().propName == selectedProps[i].PropName)
                        {
                            selectedProps.Remove(selectedProps[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides only the race objects. selectedProps and the face mesh are left alone.
        /// </summary>
        void hideRaceProps()
        {
            dragonbornBody.SetActive(false);
            dragonbornHead.SetActive(false);
            orcBody.SetActive(false);
            orcHead.SetActive(false);
        }

        /// <summary>
        /// The freckles texture counts as part of the face surface, so it goes off whenever the
        /// face mesh does.
        /// </summary>
        void turnOffAllFaceMeshes()
        {
            UIDndCharacterController.instance.facemesh.SetActive(false);
            frecklesFaceTexture.SetActive(false);
        }

        /// <summary>
        /// Adds or removes one entry in selectedProps by PropName, so there is at most one entry
        /// per name. It then recomputes the face mesh from the whole list. A race entry anywhere in
        /// the list hides the face mesh and freckles; with no race entry, any other entry shows the
        /// face mesh. On an empty list the face mesh is not touched.
        /// </summary>
        void setProp(bool isAdd, Prop propIn)
        {
            // An add with a name already present leaves the old entry unchanged. To store changed
            // values, the entry has to be removed first, as settingPropProperties does.
            if (isAdd)
            {
                if (!containsProp(propIn.PropName))
                {
                    selectedProps.Add(propIn);
                }
            }
            else
            {
                // Removes by name: an entry whose PropName matches propIn is dropped, and its
                // other values are not compared.
                for (int i = 0; i < selectedProps.Count; i++)
                {
                    if (selectedProps[i].PropName == propIn.PropName)
                    {
                        selectedProps.Remove(selectedProps[i]);
                    }
                }
            }

            // The loop stops at the first race entry, so the order of entries does not matter. For
            // example, both [orc, beard] and [beard, orc] leave the mesh hidden.
            foreach (Prop prop in selectedProps)
            {
                if (prop.PropName == "dragonborn" || prop.PropName == "orc")
                {
                    turnOffAllFaceMeshes();
                    break;
                }
                else
                {
                    UIDndCharacterController.instance.facemesh.SetActive(true);
                }
            }

            // The worn props are kept with the player's open character.
            CharacterController.instance.modifiedCategory = "prop";
            CharacterController.instance.saveCharacterPropertiesOnEdit();
        }

        /// <summary>
        /// Linear scan comparing PropName only. Scale, position and color play no part in the
        /// match.
        /// </summary>
        bool containsProp(string propIn)
        {
            for (int i = 0; i < selectedProps.Count; i++)
            {
                if (selectedProps[i].PropName == propIn)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the color on the current thumbnail, recolors _currentProp at once and re-saves
        /// the entry. It needs both _currentDndPropThumbnail and _currentProp set, and a PropObject
        /// on _currentProp, so it works only after a thumbnail has been selected or loaded.
        /// </summary>
        public void onTapPropColor(string colorIn)
        {
            _currentDndPropThumbnail.color = colorIn;
            _currentProp.GetComponent<PropObject>().setObjectColor(colorIn);
            StartCoroutine(settingPropProperties());
        }

        /// <summary>
        /// Live preview only: applies the chosen slider's value as a uniform scale on _currentProp
        /// and stores nothing. The value is stored by onReleaseScaleslider. It does nothing while
        /// _currentProp is null, for example after a race choice or a category change with no
        /// selected thumbnail.
        /// </summary>
        public void onChangePropScaleSlider()
        {
            if (_currentProp != null)
            {
                if (UIDndGameController.instance.isDungeonMaster)
                {
                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        _currentProp.transform.localScale = new Vector3(dmScaleSliderToolbar.value, dmScaleSliderToolbar.value, dmScaleSliderToolbar.value);
                    }
                    else
                    {
                        _currentProp.transform.localScale = new Vector3(dmScaleSlider.value, dmScaleSlider.value, dmScaleSlider.value);
                    }
                }
                else
                {
                    _currentProp.transform.localScale = new Vector3(scaleSlider.value, scaleSlider.value, scaleSlider.value);
                }
            }
        }

        /// <summary>
        /// Live Y preview: localPosition becomes (0, value, 0), so any X or Z offset is dropped.
        /// Like the scale handler, it stores nothing and does nothing when _currentProp is null.
        /// </summary>
        public void onChangePropYPosSlider()
        {
            Debug.Log("onChangePropYPosSlider");

            if (_currentProp != null)
            {
                if (UIDndGameController.instance.isDungeonMaster)
                {

                    if (DndConfig.IS_TRANSPARENT_WINDOW)
                    {
                        _currentProp.transform.localPosition = new Vector3(0.0f, dmYPosSliderToolbar.value, 0.0f);
                    }
                    else
                    {
                        _currentProp.transform.localPosition = new Vector3(0.0f, dmYPosSlider.value, 0.0f);
                    }
                }
                else
                {
                    _currentProp.transform.localPosition = new Vector3(0.0f, yPosSlider.value, 0.0f);
                }
            }
        }

        /// <summary>
        /// Writes the player scale slider's value into the current thumbnail, then stores it
        /// through settingPropProperties. It needs _currentDndPropThumbnail to be set.
        /// </summary>
        public void onReleaseScaleslider()
        {
            _currentDndPropThumbnail.scale = scaleSlider.value;
            StartCoroutine(settingPropProperties());
        }

        /// <summary>
        /// Pushes the current thumbnail's values onward. In DM mode the thumbnail applies its own
        /// properties. In player mode the entry is removed and re-added, because setProp ignores an
        /// add whose name is already present. Example: changing crown scale from 1.0 to 1.3 removes
        /// "crown" and saves, then at end of frame adds "crown" with Scale 1.3 and saves again.
        /// </summary>
        IEnumerator settingPropProperties()
        {
            if (UIDndGameController.instance.isDungeonMaster)
            {
                _currentDndPropThumbnail.GetComponent<DndProp>().setThumbnailProperties();
            }
            else
            {
                setProp(false, setPropProperties(_currentDndPropThumbnail));
                yield return new WaitForEndOfFrame();
                setProp(true, setPropProperties(_currentDndPropThumbnail));
            }
        }

        /// <summary>
        /// Writes the player Y slider's value into the current thumbnail and stores it, like
        /// onReleaseScaleslider.
        /// </summary>
        public void onReleaseYPosSlider()
        {
            _currentDndPropThumbnail.posY = yPosSlider.value;
            StartCoroutine(settingPropProperties());
        }

        /// <summary>
        /// Loads every selected thumbnail in the new category's container for the current mode into
        /// _currentProp and the info frame. If several are selected, as in face, the last child
        /// wins. In player mode the race case finds nothing. The NPC adjust button is turned off
        /// first, and a loaded thumbnail turns it back on.
        /// </summary>
        void showPropPropertiesOnCategoryChange(categoriesUIState state)
        {
            UIDndNPCController.instance.activateAdjustNPCPropButton(false);

            switch (state)
            {
                case categoriesUIState.bodyCategory:
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            foreach (Transform child in dmBodyCategoryToolbar.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                        else
                        {
                            foreach (Transform child in dmBodyGrid.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (Transform child in bodyCategoryGrid.transform)
                        {
                            if (child.Find("selection").gameObject.activeSelf)
                            {
                                loadDndProperty(child);
                            }
                        }
                    }
                    break;
                case categoriesUIState.faceCategory:
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            foreach (Transform child in dmFaceCategoryToolbar.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                        else
                        {
                            foreach (Transform child in dmFaceGrid.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (Transform child in faceCategoryGrid)
                        {
                            if (child.Find("selection").gameObject.activeSelf)
                            {
                                loadDndProperty(child);
                            }
                        }
                    }
                    break;
                case categoriesUIState.hatCategory:
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            foreach (Transform child in dmHatCategoryToolbar.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                        else
                        {
                            foreach (Transform child in dmHatGrid.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (Transform child in hatCategoryGrid)
                        {
                            if (child.Find("selection").gameObject.activeSelf)
                            {
                                loadDndProperty(child);
                            }
                        }
                    }
                    break;
                case categoriesUIState.raceCategory:
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            foreach (Transform child in dmRaceCategoryToolbar.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                        else
                        {
                            foreach (Transform child in dmRaceGrid.transform)
                            {
                                if (child.Find("selection").gameObject.activeSelf)
                                {
                                    loadDndProperty(child);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Makes this thumbnail's targetProp the slider and color target, fills the info frame from
        /// it and enables adjusting if it has anything adjustable.
        /// </summary>
        void loadDndProperty(Transform dndProp)
        {
            _currentProp = dndProp.GetComponent<DndProp>().targetProp;
            _currentDndPropThumbnail = dndProp.GetComponent<DndProp>();
            dndProp.GetComponent<DndProp>().loadInfoFrameProperties();
            activateAdjustButton(dndProp.GetComponent<DndProp>());
        }

        /// <summary>
        /// The NPC adjust button is enabled when the prop has at least one of color, position or
        /// scale. This runs in both modes.
        /// </summary>
        void activateAdjustButton(DndProp dndProp)
        {
            if (!dndProp.hasColor && !dndProp.hasPosition && !dndProp.hasScale)
            {
                UIDndNPCController.instance.activateAdjustNPCPropButton(false);
            }
            else
            {
                UIDndNPCController.instance.activateAdjustNPCPropButton(true);
            }
        }

        /// <summary>
        /// Clears the slider target and every DM toolbar highlight, sets the slider ranges for the
        /// mode, opens the toolbar view for the category when the transparent window is used, and
        /// then reloads the selected thumbnail. Until that reload finds a selected thumbnail,
        /// _currentProp stays null and the slider handlers do nothing.
        /// </summary>
        void setUIState(categoriesUIState state)
        {
            _currentProp = null;
            hideCategoryGraphics();

            switch (state)
            {
                case categoriesUIState.bodyCategory:
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        // DM ranges: Y from -200 to 250 and scale from 0.7 to 2.0, for both the
                        // grid and toolbar sliders.
                        setSliderValues(dmYPosSlider, -200.0f, 250.0f);
                        setSliderValues(dmYPosSliderToolbar, -200.0f, 250.0f);
                        setSliderValues(dmScaleSlider, 0.7f, 2.0f);
                        setSliderValues(dmScaleSliderToolbar, 0.7f, 2.0f);

                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            dmBodyCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(true);
                            dmBodyCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        }
                    }
                    else
                    {
                        // Player ranges: Y from -50 to 250 and DM scale from 0.7 to 1.5. The
                        // player scaleSlider's own range is not set here.
                        setSliderValues(yPosSlider, -50.0f, 250.0f);
                        setSliderValues(dmYPosSlider, -50.0f, 250.0f);
                        setSliderValues(dmYPosSliderToolbar, -50.0f, 250.0f);
                        setSliderValues(dmScaleSlider, 0.7f, 1.5f);
                        setSliderValues(dmScaleSliderToolbar, 0.7f, 1.5f);

                        // Only the body case turns on its player grid.
                        bodyCategoryGrid.gameObject.SetActive(true);
                    }
                    break;
                case categoriesUIState.faceCategory:
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        setSliderValues(dmYPosSlider, -200.0f, 250.0f);
                        setSliderValues(dmYPosSliderToolbar, -200.0f, 250.0f);
                        setSliderValues(dmScaleSlider, 0.7f, 2.0f);
                        setSliderValues(dmScaleSliderToolbar, 0.7f, 2.0f);

                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            dmFaceCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(true);
                            dmFaceCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        }
                    }
                    else
                    {
                        setSliderValues(yPosSlider, -50.0f, 250.0f);
                        setSliderValues(dmYPosSlider, -50.0f, 250.0f);
                        setSliderValues(dmYPosSliderToolbar, -50.0f, 250.0f);
                        setSliderValues(dmScaleSlider, 0.7f, 1.5f);
                        setSliderValues(dmScaleSliderToolbar, 0.7f, 1.5f);
                    }
                    break;
                case categoriesUIState.hatCategory:
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        setSliderValues(dmYPosSlider, -200.0f, 250.0f);
                        setSliderValues(dmYPosSliderToolbar, -200.0f, 250.0f);
                        setSliderValues(dmScaleSlider, 0.7f, 2.0f);
                        setSliderValues(dmScaleSliderToolbar, 0.7f, 2.0f);

                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            dmHatCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(true);
                            dmHatCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            // Of the four DM toolbar category buttons, only hat and race get the
                            // selected sprite and flare here.
                            dmHatCategorySelectionButtonToolbar.sprite = selectedGraphic;
                            dmHatCategorySelectionButtonToolbar.transform.Find("flare").gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        setSliderValues(yPosSlider, -50.0f, 250.0f);
                        setSliderValues(dmYPosSlider, -50.0f, 250.0f);
                        setSliderValues(dmYPosSliderToolbar, -50.0f, 250.0f);
                        setSliderValues(dmScaleSlider, 0.7f, 1.5f);
                        setSliderValues(dmScaleSliderToolbar, 0.7f, 1.5f);
                    }
                    break;
                case categoriesUIState.raceCategory:
                    // Race sets no slider ranges in either mode. In DM mode with the transparent
                    // window it only opens the race toolbar.
                    if (UIDndGameController.instance.isDungeonMaster)
                    {
                        if (DndConfig.IS_TRANSPARENT_WINDOW)
                        {
                            dmRaceCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(true);
                            dmRaceCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            dmRaceCategorySelectionButtonToolbar.sprite = selectedGraphic;
                            dmRaceCategorySelectionButtonToolbar.transform.Find("flare").gameObject.SetActive(true);
                        }
                    }
                    break;
            }

            showPropPropertiesOnCategoryChange(state);
        }

        /// <summary>
        /// Sets only the bounds. Unity's Slider clamps its current value into the new range.
        /// </summary>
        void setSliderValues(Slider sliderIn, float minValue, float maxValue)
        {
            sliderIn.minValue = minValue;
            sliderIn.maxValue = maxValue;
        }

        /// <summary>
        /// Hides all four DM toolbar lists and scrollbars and marks every toolbar category button
        /// unselected. The scrollbars are shrunk to zero scale while their objects stay active.
        /// </summary>
        private void hideCategoryGraphics()
        {
            dmBodyCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(false);
            dmBodyCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = Vector3.zero;

            dmFaceCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(false);
            dmFaceCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = Vector3.zero;

            dmHatCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(false);
            dmHatCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = Vector3.zero;

            dmRaceCategoryToolbarParent.transform.Find("Viewport").gameObject.SetActive(false);
            dmRaceCategoryToolbarParent.transform.Find("Scrollbar Vertical").localScale = Vector3.zero;

            dmBodyCategorySelectionButtonToolbar.sprite = unselectedGraphic;
            dmFaceCategorySelectionButtonToolbar.sprite = unselectedGraphic;
            dmHatCategorySelectionButtonToolbar.sprite = unselectedGraphic;
            dmRaceCategorySelectionButtonToolbar.sprite = unselectedGraphic;

            dmBodyCategorySelectionButtonToolbar.transform.Find("flare").gameObject.SetActive(false);
            dmFaceCategorySelectionButtonToolbar.transform.Find("flare").gameObject.SetActive(false);
            dmHatCategorySelectionButtonToolbar.transform.Find("flare").gameObject.SetActive(false);
            dmRaceCategorySelectionButtonToolbar.transform.Find("flare").gameObject.SetActive(false);
        }

        /// <summary>
        /// One worn prop as saved and loaded. It is a value type, so lists hold copies. Only Scale,
        /// PosY and Color are applied by setPropProperties(Prop). A null Color means no recolor.
        /// PropName must match both the loadProps cases and the thumbnails' propName for an entry
        /// to take effect.
        /// </summary>
        public struct Prop
        {
            public string PropName;
            public float Scale;
            public float RotX;
            public float RotY;
            public float RotZ;
            public float PosX;
            public float PosY;
            public string Color;

            /// <summary>
            /// Fills every field in order, with color last.
            /// </summary>
            public Prop(string propName, float scale, float rotX, float rotY, float rotZ, float posX, float posY, string color)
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
    }
}
