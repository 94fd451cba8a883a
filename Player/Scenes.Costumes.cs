/*
 * Builds the costume props of the tabletop scene in two stages. The NPC and prop windows are
 * hidden and the right-click NPC menu is wired at once. Everything that reads the prop, NPC and
 * camera controllers is handed to Loaded as a callback instead. That callback walks a table of
 * four categories, each pairing a model group, prop names and three grids, and fetches each name's
 * model from the prop controller's public field of the same name by reflection. Every name yields
 * one thumbnail per grid, and each thumbnail's button is bound by reflection to that category's
 * tap handlers on the controller.
 */
using System;
using TeltaBex;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        // The costume props as the saved scene holds them: each prop model hidden under its body, face or hat group with the
        // coloured parts its PropObject recolours, the body group under the tracked body costume group; a thumbnail per prop,
        // named after it, in each of the player's, the game master's and the game master's toolbar grids, with its DndProp,
        // its "selection" tick and its button wired to the prop's handler and then the thumbnail's; the player's prop scale
        // slider from 0.7 to 1.5; the NPC windows held closed, the NPC list's add button and row prefab, and the name fields wired.
        static void Costumes()
        {
            Hide<UIDndNPCController>("addDmNpcWindow", "addDmNpcWindowToolbar", "adjustPropWindow", "adjustPropWindowToolbar", "closeAddNPCWarningWindow", "closeAddNPCWarningWindowToolbar");
            Hide<UIDndPropController>("dmAdjustPropWindow", "playerAdjustPropWindow");
            Wire("rightClickNPCMenu", UnityEngine.Object.FindObjectOfType<RightClickNPCMenu>().gameObject);
            Loaded(() =>
            {
                UIDndPropController props = UnityEngine.Object.FindObjectOfType<UIDndPropController>();
                UIDndNPCController npcs = UnityEngine.Object.FindObjectOfType<UIDndNPCController>();
                props.bodyPropsGroup.SetParent(UnityEngine.Object.FindObjectOfType<UIDndCameraController>().bodyCostumeGroup.transform, false);
                var categories = new (string category, Transform group, string[] names, Transform[] grids)[]
                {
                    ("body", props.bodyPropsGroup, new[] { "cloakBody", "ironArmor", "leatherArmor", "leatherPlatedArmor", "skullNecklace", "spikedArmor" },
                        new[] { props.bodyCategoryGrid, props.dmBodyGrid.transform, props.dmBodyCategoryToolbar.transform }),
                    ("face", props.facePropsGroup, new[] { "beard", "elfEars", "frecklesFaceTexture", "longHair", "mustache", "steampunkGlasses" },
                        new[] { props.faceCategoryGrid, props.dmFaceGrid.transform, props.dmFaceCategoryToolbar.transform }),
                    ("hat", props.hatPropsGroup, new[] { "antlerHelmet", "cloakHead", "crown", "crown02", "elvenHood", "flowerCrown", "hair01", "hair02", "jesterHat",
                        "knightHelmet", "starHeadband", "tiara", "valkyrieHelmet", "vikingHelmet", "witchHat", "wizardHood" },
                        new[] { props.hatCategoryGrid, props.dmHatGrid.transform, props.dmHatCategoryToolbar.transform }),
                    ("race", null, new[] { "dragonborn", "orc" }, new[] { props.raceCategoryGrid, props.dmRaceGrid.transform, props.dmRaceCategoryToolbar.transform }),
                };
                foreach (var (category, group, names, grids) in categories)
                {
                    foreach (string name in names)
                    {
                        // Race entries have no model; for the others the name must match a public
                        // field of the controller, since GetField returns null for an unknown name
                        // and calling GetValue on that throws.
                        GameObject model = category == "race" ? null : (GameObject)typeof(UIDndPropController).GetField(name).GetValue(props);
                        // A null field value skips only the model setup; its thumbnails are still
                        // built, with no target prop.
                        if (model != null)
                        {
                            model.transform.SetParent(group, false);
                            model.SetActive(false);
                            model.GetComponent<MeshRenderer>();
                            // The model adds itself to the parts its own PropObject recolours.
                            model.GetComponent<PropObject>().gameObjectWithColors.Add(model);
                        }
                        // Three thumbnails per name, one per grid: the 6 body names give 18, the
                        // 16 hat names 48.
                        foreach (Transform grid in grids)
                        {
                            GameObject thumbnail = Add(name, typeof(DndProp), typeof(Button));
                            thumbnail.transform.SetParent(grid, false);
                            Add("selection").transform.SetParent(thumbnail.transform, false);
                            // The tick starts hidden; the first click listener below finds it by
                            // name to tell whether the prop is already selected.
                            thumbnail.transform.Find("selection").gameObject.SetActive(false);
                            DndProp prop = thumbnail.GetComponent<DndProp>();
                            prop.targetProp = model;
                            prop.propName = name;
                            // Freckles has a model but gets no color, scale or position controls,
                            // and race thumbnails, having no model, get none either.
                            prop.hasColor = prop.hasScale = prop.hasPosition = model != null && name != "frecklesFaceTexture";
                            prop.scale = 1.0f;
                            prop.posY = 125.0f;
                            prop.color = "";
                            Button button = thumbnail.GetComponent<Button>();
                            // For category "face" this builds "onTapFaceProp", and the next line
                            // binds "onTapFacePropGO"; CreateDelegate throws if the controller has
                            // no method of that name and signature.
                            string handler = "onTap" + char.ToUpper(category[0]) + category.Substring(1) + "Prop";
                            var onTapGO = (Action<GameObject>)System.Delegate.CreateDelegate(typeof(Action<GameObject>), props, handler + "GO");
                            var onTap = (Action<string>)System.Delegate.CreateDelegate(typeof(Action<string>), props, handler);
                            // Listeners run in the order added: the name handler fires only while
                            // the tick is hidden, then the thumbnail handler fires on every click.
                            button.onClick.AddListener(() => { if (!thumbnail.transform.Find("selection").gameObject.activeSelf) onTap(name); });
                            button.onClick.AddListener(() => onTapGO(thumbnail));
                        }
                    }
                }
                props.scaleSlider.minValue = 0.7f;
                props.scaleSlider.maxValue = 1.5f;
                foreach (Transform container in new[] { npcs.dmNPCContainer, npcs.dmNPCContainerToolbar })
                {
                    Add("addNPCButton", typeof(Button)).transform.SetParent(container, false);
                }
                npcs.npcSelectionPrefab.GetComponent<RightClickNPCSelectionButton>();
                npcs.npcSelectionPrefab.transform.Find("selection").gameObject.SetActive(false);
                // The typed text is ignored and the handler gets the field itself, so one method
                // serves both the window and the toolbar fields.
                npcs.customNPCNameInputField.onValueChanged.AddListener(text => npcs.onNPCNameInputFieldChange(npcs.customNPCNameInputField));
                npcs.customNPCNameInputFieldToolbar.onValueChanged.AddListener(text => npcs.onNPCNameInputFieldChange(npcs.customNPCNameInputFieldToolbar));
            });
        }
    }
}
