using UnityEngine;
using TMPro;

namespace TeltaBex
{
    /// <summary>
    /// Contains reference to data and methods for representing a player on a game board.
    /// See also <see cref="MapCreatureToken"/>, as these two have been separated out from each other, since they are similar, but serve two purposes.
    /// </summary>
    /// <seealso cref="MapCreatureToken"/>
    public class MapPlayerToken : MonoBehaviour
    {
        /// <summary>
        /// This is the minimum scale on one axis for profile images, applied in maximizeSprite.
        /// </summary>
        private float minScaleX = 1.35f;
        private float minScaleY = 1.35f;
        /// <summary>
        /// This is our representation of the players user ID.  This is an out of game identifier, and is meant to identify the token for the player using it.
        /// </summary>
        public string userId;
        /// <summary>
        /// This is our representation of the players user name.  This is an out of game identifier. 
        /// </summary>
        public string playerName;
        /// <summary>
        /// This is our representation of the characters race.  This is an in game identifier, and is meant to be used to indentify which image is on this players token. 
        /// </summary>
        public string characterRace;
        /// <summary>
        /// This is the profile URL for this player. 
        /// </summary>
        public string characterProfileURL;
        /// <summary>
        /// This is the profile texture for this player. 
        /// </summary>
        public Texture characterProfileTexture;

        public GameObject nameBox;

        /// <summary>
        /// This is the sprite renderer that is present on the players icon in the game.  
        /// </summary>
        public SpriteRenderer tokenSpriteRenderer;
        /// <summary>
        /// The sprite used for any token of a dragonborn character.
        /// Null if not dragonborn.
        /// </summary>
        public Sprite dragonbornToken;
        /// <summary>
        /// The sprite used for any token of a dwarf character.
        /// Null if not dwarf.
        /// </summary>
        public Sprite dwarfToken;
        /// <summary>
        /// The sprite used for any token of a elf character.
        /// Null if not elf.
        /// </summary>
        public Sprite elfToken;
        /// <summary>
        /// The sprite used for any token of a gnome character.
        /// Null if not gnome.
        /// </summary>
        public Sprite gnomeToken;
        /// <summary>
        /// The sprite used for any token of a halfling character.
        /// Null if not halfling.
        /// </summary>
        public Sprite halflingToken;
        /// <summary>
        /// The sprite used for any token of a half elf character.
        /// Null if not half elf.
        /// </summary>
        public Sprite halfElfToken;
        /// <summary>
        /// The sprite used for any token of a human character.
        /// Null if not human.
        /// </summary>
        public Sprite humanToken;
        /// <summary>
        /// The sprite used for any token of a orc character.
        /// Null if not orc.
        /// </summary>
        public Sprite orcToken;
        /// <summary>
        /// The sprite used for any token of a tiefling character.
        /// Null if not tiefling.
        /// </summary>
        public Sprite tieflingToken;

        /// <summary>
        /// The 3D miniature used for the dwarf in game.
        /// </summary>
        [Header("3d Miniatures")]
        public GameObject dwarfMiniature3D;
        /// <summary>
        /// The 3D miniature used for the human in game.
        /// </summary>
        public GameObject humanMiniature3D;
        /// <summary>
        /// The 3D miniature used for the orc in game.
        /// </summary>
        public GameObject orcMiniature3D;
        /// <summary>
        /// The 3D miniature used for the warrior in game.
        /// </summary>
        public GameObject warriorMiniature3D;
        /// <summary>
        /// A refernce that tells us if we are using the 3D miniatures versus sprites.
        /// </summary>
        public bool is3DMiniature = false;

        /// <summary>
        /// The text UI feild that appears above the player token.  This displays the player's chosen name in game.
        /// </summary>
        [Space(8)]
        public TextMeshPro playerNameText;
        /// <summary>
        /// This method is called when setting the Token's image for the player.  Uses the profile texture if present, otherwise the sprite matching the character race.
        /// </summary>
        public void setTokenImage()
        {
            // The object and the renderer are both enabled, so a token that was hidden either way
            // shows again.
            tokenSpriteRenderer.gameObject.SetActive(true);
            tokenSpriteRenderer.enabled = true;
            // A profile texture always overrides the race sprite. An unmatched race keeps the
            // previous sprite.
            if (characterProfileTexture != null)
                tokenSpriteRenderer.sprite = ConvertToSprite(characterProfileTexture);
            else if (characterRace == "dragonborn")
                tokenSpriteRenderer.sprite = dragonbornToken;
            else if (characterRace == "dwarf")
                tokenSpriteRenderer.sprite = dwarfToken;
            else if (characterRace == "elf")
                tokenSpriteRenderer.sprite = elfToken;
            else if (characterRace == "gnome")
                tokenSpriteRenderer.sprite = gnomeToken;
            else if (characterRace == "half elf")
                tokenSpriteRenderer.sprite = halfElfToken;
            else if (characterRace == "halfling")
                tokenSpriteRenderer.sprite = halflingToken;
            else if (characterRace == "human")
                tokenSpriteRenderer.sprite = humanToken;
            else if (characterRace == "orc")
                tokenSpriteRenderer.sprite = orcToken;
            else if (characterRace == "tiefling")
                tokenSpriteRenderer.sprite = tieflingToken;
            // The name is shown to everyone here, unlike setPlayerMiniature, which shows it only
            // to the dungeon master.
            playerNameText.text = playerName;
            nameBox.SetActive(true);
            // The fixed size is set after the sprite, so each image is drawn into the same 2.5 by
            // 2.5 area.
            tokenSpriteRenderer.size = new Vector2(2.5f, 2.5f);

        }
        private Sprite ConvertToSprite(Texture texture)
        {
            // This cast throws if the profile texture is not a Texture2D, for example a
            // RenderTexture.
            Texture2D newTexture = (Texture2D)texture;
            // The scale is set from the texture's pixel dimensions before the sprite is built.
            maximizeSprite(newTexture.width, newTexture.height);
            return Sprite.Create(newTexture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        /// <summary>
        /// Converts pixels to scale at 1000 pixels per unit, then enlarges uniformly until the x
        /// axis is at least 1.35. The y check runs only when x already meets that minimum. For
        /// example, 500 by 2000 gives 0.5 by 2.0; multiply is 2.7, so the result is 1.35 by 5.4.
        /// </summary>
        private void maximizeSprite(float width, float height)
        {
            tokenSpriteRenderer.transform.localScale = new Vector3(((width / 1000)), ((height / 1000)), 1);
            float multiply = 1.0f;
            if (tokenSpriteRenderer.transform.localScale.x < minScaleX)
                multiply = minScaleX / tokenSpriteRenderer.transform.localScale.x;
            else if (tokenSpriteRenderer.transform.localScale.y < minScaleY)
                multiply = minScaleY / tokenSpriteRenderer.transform.localScale.y;
            tokenSpriteRenderer.transform.localScale = new Vector3(tokenSpriteRenderer.transform.localScale.x * multiply, tokenSpriteRenderer.transform.localScale.y * multiply, 1);

        }
        /// <summary>
        /// Sets the token image from the profile texture if present, otherwise from the given character race.
        /// </summary>
        /// <param name="characterRaceIn"></param>
        public void setPlayerTokenImage(string characterRaceIn)
        {
            tokenSpriteRenderer.gameObject.SetActive(true);
            tokenSpriteRenderer.enabled = true;
            // The return skips the race switch, so the profile texture always wins.
            if (characterProfileTexture != null)
            {
                tokenSpriteRenderer.sprite = ConvertToSprite(characterProfileTexture);
                tokenSpriteRenderer.size = new Vector2(2.5f, 2.5f);
                return;
            }
            // The race keys here must match those used in setTokenImage and setPlayerMiniature.
            switch (characterRaceIn)
            {
                case "dragonborn":
                    tokenSpriteRenderer.sprite = dragonbornToken;
                    break;
                case "dwarf":
                    tokenSpriteRenderer.sprite = dwarfToken;
                    break;
                case "elf":
                    tokenSpriteRenderer.sprite = elfToken;
                    break;
                case "gnome":
                    tokenSpriteRenderer.sprite = gnomeToken;
                    break;
                case "half elf":
                    tokenSpriteRenderer.sprite = halfElfToken;
                    break;
                case "halfling":
                    tokenSpriteRenderer.sprite = halflingToken;
                    break;
                case "human":
                    tokenSpriteRenderer.sprite = humanToken;
                    break;
                case "orc":
                    tokenSpriteRenderer.sprite = orcToken;
                    break;
                case "tiefling":
                    tokenSpriteRenderer.sprite = tieflingToken;
                    break;

            }
            tokenSpriteRenderer.size = new Vector2(2.5f, 2.5f);

        }
        /// <summary>
        /// Enables the 3D Miniatures for this player. Based on the character race, activates the matching miniature.
        /// </summary>
        public void setPlayerMiniature()
        {
            
            // Several races share the human miniature. No earlier miniature is deactivated, so a
            // second call with a different race leaves two active.
            if (characterRace == "dragonborn")
            {
                warriorMiniature3D.SetActive(true);
            }
            else if (characterRace == "dwarf")
            {
                dwarfMiniature3D.SetActive(true);
            }
            else if (characterRace == "elf")
            {
                humanMiniature3D.SetActive(true);
            }
            else if (characterRace == "gnome")
            {
                humanMiniature3D.SetActive(true);
            }
            else if (characterRace == "half elf")
            {
                humanMiniature3D.SetActive(true);
            }
            else if (characterRace == "halfling")
            {
                humanMiniature3D.SetActive(true);
            }
            else if (characterRace == "human")
            {
                humanMiniature3D.SetActive(true);
            }
            else if (characterRace == "orc")
            {
                orcMiniature3D.SetActive(true);
            }
            else if (characterRace == "tiefling")
            {
                humanMiniature3D.SetActive(true);
            }
            // This flag is set even when the race matches no branch and no miniature is enabled.
            is3DMiniature = true;
            // Only the dungeon master sees the name box over 3D miniatures.
            if (UIDndGameController.instance.isDungeonMaster)
            {
                playerNameText.text = playerName;
                nameBox.SetActive(true);
            }
        }
    }
}
