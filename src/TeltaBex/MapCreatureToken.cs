using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Controls the in game representation of creatures, and the 2D images set on top of them managed by <see cref="MeshRenderer"/>.
    /// Has references to sprites used for the representation of creatures (Sorted by 2D and 3D prefabs)
    /// Methods for loading and changing creature sprites.
    /// <para> Creatures are 3D tokens with 2D squares containing a sprite positioned on top of them</para>
    /// </summary>
    /// <seealso cref="MapCreatureToken"/>
    /// <seealso cref="MeshRenderer"/>
    public class MapCreatureToken : MonoBehaviour
    {
        /// <summary>
        /// The material for the 3D creature token on the game board. 
        /// </summary>
        public Material creature3DMat;
        /// <summary>
        /// The game object that represents the 3D creature on the game board.  
        /// </summary>
        public GameObject creature3DToken;
        /// <summary>
        /// The game object that represents the 2D creature on the game board. 
        /// </summary>
        public GameObject creatureSpriteToken;
        /// <summary>
        /// The transform that this token should be parented under. 
        /// </summary>
        public Transform creature3DParent;
        /// <summary>
        /// Is this token currently showing the 3D creature representation on the game board? 
        /// </summary>
        public bool is3DCreature;
        /// <summary>
        /// Is this token representing a creature that is being controlled by another player? 
        /// </summary>
        public bool is2DPlayerCreature;
        /// <summary>
        /// The current health points of this creature. 
        /// Used to set it's default value in the inspector
        /// </summary>
        public int creatureHP;
        /// <summary>
        /// The SpriteRenderer component that contains the image that appears on this token. 
        /// </summary>
        public SpriteRenderer creatureSprite;
        /// <summary>
        /// The width of this token representation, used for resizing based on size?
        /// </summary>
        public float width;
        /// <summary>
        /// The height of this token representation, used for resizing based on size?
        /// </summary>
        public float height;
        /// <summary>
        /// The sprite that is currently being displayed on this token, such has default is dungeonSkeleton, can also be set at runtime. (Used for representing 2D creature on game board.)
        /// </summary>
        [Header("2D Creatures")]
        public Texture dungeonSkeletonTexture;
        /// <summary>
        /// The sprite can also be set at runtime. (Used for representing 2D creature on game board.)
        /// </summary>
        public Texture goblinTexture;
        /// <summary>
        /// The sprite can also be set at runtime. (Used for representing 2D creature on game board.)
        /// </summary>
        public Texture goblinWarriorTexture;
        /// <summary>
        /// The sprite can also be set at runtime. (Used for representing 2D creature on game board.)
        /// </summary>
        public Texture orcTexture;
        /// <summary>
        /// The sprite can also be set at runtime. (Used for representing 2D creature on game board.)
        /// </summary>
        public Texture skeletonTexture;
        /// <summary>
        /// The sprite can also be set at runtime. (Used for representing 2D creature on game board.)
        /// </summary>
        public Texture skeletonWizardTexture;
        /// <summary>
        /// The sprite can also be set at runtime. (Used for representing 2D creature on game board.)
        /// </summary>
        public Texture spikeDragonTexture;
        /// <summary>
        /// The prefab that is the 3D model used for the @Creature3DToken, such has default is dungeonSkeletonPrefab, can also be set at runtime.
        /// </summary>
        [Space(12)]
        [Header("3D Creatures")]
        public GameObject dungeonSkeletonPrefab;
        /// <summary>
        /// default is goblinPrefab
        /// </summary>
        public GameObject goblinPrefab;
        /// <summary>
        /// default is goblinWarriorPrefab
        /// </summary>
        public GameObject goblinWarriorPrefab;
        /// <summary>
        /// default is orcPrefab
        /// </summary>
        public GameObject orcPrefab;
        /// <summary>
        /// default is skeletonIdlePrefab
        /// </summary>
        public GameObject skeletonIdlePrefab;
        /// <summary>
        /// default is skeletonWizardPrefab
        /// </summary>
        public GameObject skeletonWizardPrefab;
        /// <summary>
        /// default is spikeDragonPrefab
        /// </summary>
        public GameObject spikeDragonPrefab;
        /// <summary>
        /// The name of the creature this token represents.  This should match the name for the DndCreatureDefintion, if possible. 
        /// </summary>
        public string creatureName = "";
        /// <summary>
        /// The unique ID of the creature this token represents.
        /// </summary>
        public string creatureID = "";
        /// <summary>
        /// The url to load the image on the face of the creature token from. 
        /// </summary>
        public string creatureURL = "";
        /// <summary>
        /// Called when this token should change what sprite image it is displaying. Matches the creature name with known images.
        /// </summary>
        /// <param name="url">The URL to load the image. Or if it is one of the creature sprites saved in the asset bundle, the creature name can be passed in.</param>
        public void loadCreatureImage(string url)
        {
                // Only these seven keys are served from built-in sprites; any other string,
                // including an empty one, is treated as a web address and fetched. The keys must
                // match the case labels in Load2DToken exactly, or a known creature will be
                // requested over the network instead.
                if (url == "dungeonSkeleton" || url == "goblin" || url == "goblinWarrior" || url == "orcCreature" || url == "skeleton" || url == "skeletonWizard" || url == "spikeDragon")
                {
                    // Built-in sprites are assigned as they are, without the rescaling that
                    // downloaded images get in LoadSprite.
                    Load2DToken(url);
                }
                else
                {
                    // The download runs as a coroutine on this component, so it stops if this
                    // object is disabled or destroyed before it finishes.
                    StartCoroutine(LoadSprite(url));
                }
            
        }
        /// <summary>
        /// Loads the 2D pieces of the MapCreatures as Sprites
        /// </summary>
        /// <param name="url">The URL to load the image from.</param>
        IEnumerator LoadSprite(string url)
        {
            // Yielding the WWW object suspends the coroutine until the request completes; the
            // texture is read only after that.
            WWW www = new WWW(url);
            yield return www;

            // The pivot of 0.5, 0.5 centres the image on the token, and the rect covers the whole
            // downloaded texture. No error is checked, so a failed request still produces a sprite
            // from whatever texture WWW returns.
            creatureSprite.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            // Must run after the sprite is assigned, because the scale is computed from the
            // renderer's current size.
            maximizeTokenSize();
        }
        /// <summary>
        /// This method is used to set the sprite of the 2D token to the known sprite matching the creature name.
        /// </summary>
        /// <param name="creatureURLIn">The creature for the 2D creature</param>
        public void Load2DToken(string creatureURLIn)
        {
            // A name outside the seven cases leaves the current sprite unchanged.
            switch (creatureURLIn)
            {
                case "dungeonSkeleton":
                    // Sprites are taken from the shared map controller, so every token with the
                    // same name shows the same Sprite asset.
                    creatureSprite.sprite = UIDndMapController.instance.dungeonSkeletonSprite;
                    break;
                case "goblin":
                    creatureSprite.sprite = UIDndMapController.instance.goblinSprite;
                    break;
                case "goblinWarrior":
                    creatureSprite.sprite = UIDndMapController.instance.goblinWarriorSprite;
                    break;
                case "orcCreature":
                    creatureSprite.sprite = UIDndMapController.instance.orcSprite;
                    break;
                case "skeleton":
                    creatureSprite.sprite = UIDndMapController.instance.skeletonSprite;
                    break;
                case "skeletonWizard":
                    creatureSprite.sprite = UIDndMapController.instance.skeletonWizardSprite;
                    break;
                case "spikeDragon":
                    creatureSprite.sprite = UIDndMapController.instance.spikeDragonSprite;
                    break;

            }
            Debug.Log("Load2DToken");
        }
        /// <summary>
        /// This method is used to load the 3D model of the 3D creature.
        /// </summary>
        /// <param name="creature3dIn"></param>
        public void load3DCreature(string creature3dIn)
        {
            //This method is meant to load the 3D models for the creature
            // declare new gameobject
            GameObject newCreature3D = null;
            // sets the gameobject equal to the creature3DPrefab that is selected
            switch (creature3dIn)
            {
                // The keys match those in Load2DToken, except that "skeleton" maps to the idle
                // prefab.
                case "dungeonSkeleton":
                    newCreature3D = Instantiate(dungeonSkeletonPrefab);
                    break;
                case "goblin":
                    newCreature3D = Instantiate(goblinPrefab);
                    break;
                case "goblinWarrior":
                    newCreature3D = Instantiate(goblinWarriorPrefab);
                    break;
                case "orcCreature":
                    newCreature3D = Instantiate(orcPrefab);
                    break;
                case "skeleton":
                    newCreature3D = Instantiate(skeletonIdlePrefab);
                    break;
                case "skeletonWizard":
                    newCreature3D = Instantiate(skeletonWizardPrefab);
                    break;
                case "spikeDragon":
                    newCreature3D = Instantiate(spikeDragonPrefab);
                    break;

            }
            // An unknown name leaves newCreature3D null, and this line then throws. Passing false
            // keeps the prefab's local values so that they can be zeroed below, which puts the
            // model exactly at the parent's origin.
            newCreature3D.transform.SetParent(creature3DParent, false);
            newCreature3D.transform.localPosition = Vector3.zero;
            newCreature3D.transform.localEulerAngles = Vector3.zero;
        }
        /// <summary>
        /// Loads the image into the creature token. Changing the texture on the 3D model and the sprite on the 2D token.
        /// Used for the creatures that are local to the scene.
        /// </summary>
        /// <param name="creatureNameIn"></param>
        public void LoadLocalSprite(string creatureNameIn)
        {
            //Creatures shown side by side in the inspector
            if (creatureNameIn == "dungeonSkeleton")
            {
                //This if block is used to load into the dungeon skeleton token
                creatureSprite.sprite = UIDndMapController.instance.dungeonSkeletonSprite;
                // Reading .material gives this renderer its own material instance, so changing the
                // texture does not alter other tokens that share the asset.
                creature3DToken.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", dungeonSkeletonTexture);
            }
            else if (creatureNameIn == "goblin")

            {
                //This else block is used to load into the goblin token
                creatureSprite.sprite = UIDndMapController.instance.goblinSprite;
                creature3DToken.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", goblinTexture);
            }
            else if (creatureNameIn == "goblinWarrior")

            {
                //This else block is used to load into the goblin warrior token
                creatureSprite.sprite = UIDndMapController.instance.goblinWarriorSprite;
                creature3DToken.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", goblinWarriorTexture);
            }
            else if (creatureNameIn == "orcCreature")
            {
                //This else block is used to load into the orc token
                creatureSprite.sprite = UIDndMapController.instance.orcSprite;
                creature3DToken.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", orcTexture);
            }
            else if (creatureNameIn == "skeleton")

            {
                //This else block is used to load into the skeleton token
                creatureSprite.sprite = UIDndMapController.instance.skeletonSprite;
                creature3DToken.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", skeletonTexture);
            }
            else if (creatureNameIn == "skeletonWizard")

            {
                //This else block is used to load into the skeleton wizard token
                creatureSprite.sprite = UIDndMapController.instance.skeletonWizardSprite;
                creature3DToken.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", skeletonWizardTexture);
            }
            else if (creatureNameIn == "spikeDragon")

            {
                //This else block is used to load into the Spike Dragon token
                creatureSprite.sprite = UIDndMapController.instance.spikeDragonSprite;
                creature3DToken.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", spikeDragonTexture);
            }
            // An unknown name still reaches these lines, so the size and scale are reset while the
            // sprite and texture stay as they were.
            creatureSprite.size = new Vector2(2.5f, 2.5f);
            // Both axes use the same fixed scale because the local sprites are shown square; the z
            // scale is left at 0.
            creatureSprite.transform.localScale = new Vector3(2.1f, 2.1f);
        }
        /// <summary>
        /// Scales a downloaded sprite so that its larger side is at least 1.55 units, keeping the
        /// aspect ratio. For example, with a size of 800 by 400, the scale is 0.8 by 0.4; x is
        /// larger, so multiply is 1.55 / 0.8 = 1.9375, giving 1.55 by 0.775.
        /// </summary>
        private void maximizeTokenSize()
        {
            // This treats the renderer's size as pixels, at 1000 per unit. It depends on the
            // current size, not on the texture's dimensions.
            float x = (creatureSprite.size.x / 1000);
            float y = (creatureSprite.size.y / 1000);
            creatureSprite.transform.localScale = new Vector3(x, y, 1);
            float multiply = 1.0f;
            float targetSpriteOverlaySize = 1.55f;
            // Only the larger axis is brought up to the target. The else-if branches can only run
            // once that axis is already at or above 1.55, which means the smaller axis would be
            // scaled up, not down.
            if (creatureSprite.transform.localScale.x >= creatureSprite.transform.localScale.y)
            {
                if (creatureSprite.transform.localScale.x < targetSpriteOverlaySize)
                    multiply = targetSpriteOverlaySize / creatureSprite.transform.localScale.x;
                else if (creatureSprite.transform.localScale.y < targetSpriteOverlaySize)
                    multiply = targetSpriteOverlaySize / creatureSprite.transform.localScale.y;
            }
            else
            {
                if (creatureSprite.transform.localScale.y < targetSpriteOverlaySize)
                    multiply = targetSpriteOverlaySize / creatureSprite.transform.localScale.y;
                else if (creatureSprite.transform.localScale.x < targetSpriteOverlaySize)
                    multiply = targetSpriteOverlaySize / creatureSprite.transform.localScale.x;
            }
            // If both axes are already at least 1.55, multiply stays 1 and large images keep their
            // raw scale.
            creatureSprite.transform.localScale = new Vector3(creatureSprite.transform.localScale.x * multiply, creatureSprite.transform.localScale.y * multiply, 1);
            // The size is reset to the fixed 2.5 only after the scale has been taken from the old
            // size. Calling this method again therefore computes from 2.5, which gives 0.0025 and
            // then 1.55 on both axes.
            creatureSprite.size = new Vector2(2.5f, 2.5f);
        }
        /// <summary>
        /// This is a method that sets the rotation of the creature to look at the main camera
        /// </summary>
        public void creature2DLookAtCamera()
        {
            // This turns the whole token, 3D parts included, toward the background camera, not the
            // main camera.
            transform.LookAt(UIDndBackgroundController.instance.backgroundCamera.transform);
        }
    }
}
