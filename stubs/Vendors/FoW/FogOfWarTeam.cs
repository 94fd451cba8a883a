// Stand-in for the fog of war package's team component: it keeps what the team has uncovered as bytes,
// one per cell (0 = uncovered, 255 = fogged), and draws nothing.
using UnityEngine;

namespace FoW
{
    public class FogOfWarTeam : MonoBehaviour
    {
        public int mapResolution = 128;
        byte[] fog;

        byte[] Fog => fog ?? (fog = Fogged());

        byte[] Fogged()
        {
            var bytes = new byte[mapResolution * mapResolution];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = 255;
            return bytes;
        }

        // Fogs the whole map again.
        public void Reinitialize() { fog = Fogged(); }

        public byte[] GetFogBytes() => (byte[])Fog.Clone();

        public void SetFogBytes(byte[] bytes)
        {
            if (bytes != null) fog = (byte[])bytes.Clone();
        }
    }
}
