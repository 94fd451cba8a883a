// Stand-in for AkilliMum's 2D weather effects (fog sprite, rain and snow post effects): components that
// the game turns on and off; they draw nothing.
using UnityEngine;

namespace AkilliMum.Standard.D2WeatherEffects
{
    public class D2FogsSprite : MonoBehaviour
    {
    }

    public class D2RainsPE : MonoBehaviour
    {
    }

    public class D2SnowsPE : MonoBehaviour
    {
    }
}
