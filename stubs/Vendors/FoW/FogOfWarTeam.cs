// Stand-in for the Fog of War asset's team component: Reinitialize would clear what the team has seen; nothing is drawn.
using UnityEngine;

namespace FoW
{
    public class FogOfWarTeam : MonoBehaviour
    {
        public void Reinitialize() { }
    }
}
