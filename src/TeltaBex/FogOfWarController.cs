using System;
using FoW;
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Fog of war over 2D maps. The game master shows or hides the fog, sets the radius cleared
    /// around each player and resets what has been uncovered, and each change reaches the players;
    /// a player who joins gets the whole fog at once. The game master sees through the fog, the
    /// players do not.
    /// </summary>
    public class FogOfWarController : MonoBehaviour
    {
        public static FogOfWarController instance;

        public FogOfWarTeam fogOfWarTeam;
        public GameObject fogOfWarQuad;

        // Fog alpha for the game master, who has to see the map beneath, and for the players.
        private const float DM_FOG_ALPHA = 0.5f;
        private const float PLAYER_FOG_ALPHA = 1f;

        // The radius the game master last chose; until then the players keep their own.
        private float _fogOfWarRadius;
        private bool _isFogOfWarRadiusSet;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Game master: sends the players what has been uncovered so far, whether the fog is shown
        /// and the radius chosen, as when a player joins.
        /// </summary>
        public void sendFogOfWarInfo()
        {
            DndNetworkController.instance.sendFogBytes(Convert.ToBase64String(fogOfWarTeam.GetFogBytes()));
            DndNetworkController.instance.setFogofWarQuadActive(fogOfWarQuad.activeSelf);

            if (_isFogOfWarRadiusSet)
            {
                DndNetworkController.instance.sendFogOfWarCircleRadius(_fogOfWarRadius);
            }
        }

        /// <summary>
        /// Player: takes over the fog the game master sent with sendFogOfWarInfo. An empty or
        /// damaged message leaves the fog as it is.
        /// </summary>
        public void importFOW(string fogBytes)
        {
            if (fogBytes == "")
            {
                return;
            }

            try
            {
                fogOfWarTeam.SetFogBytes(Convert.FromBase64String(fogBytes));
            }
            catch (FormatException)
            {
                Debug.Log("[FogOfWarController] importFOW fogBytes are not base64");
            }
        }

        /// <summary>
        /// Sees through the fog as the game master, not as a player; set as a game starts.
        /// </summary>
        public void setFogTransparency()
        {
            Material fogMaterial = fogOfWarQuad.GetComponent<Renderer>().material;
            Color fogColor = fogMaterial.color;
            fogColor.a = UIDndGameController.instance.isDungeonMaster ? DM_FOG_ALPHA : PLAYER_FOG_ALPHA;
            fogMaterial.color = fogColor;
        }

        // # game master toggle: shows or hides the fog here and for the players
        public void onToggleFogOfWar(bool isShow)
        {
            fogOfWarQuad.SetActive(isShow);
            DndNetworkController.instance.setFogofWarQuadActive(isShow);
        }

        // # game master slider: the radius cleared around each player, here and for the players
        public void onChangeFogOfWarRadius(float radiusValue)
        {
            _fogOfWarRadius = radiusValue;
            _isFogOfWarRadiusSet = true;

            VirtualConferenceCall.instance.adjustFogOfWarRadius(radiusValue);
            DndNetworkController.instance.sendFogOfWarCircleRadius(radiusValue);
        }

        // # game master button: covers the whole map again, here and for the players
        public void onTapResetFogOfWar()
        {
            fogOfWarTeam.Reinitialize();
            DndNetworkController.instance.resetFogOfWar();
        }
    }
}
